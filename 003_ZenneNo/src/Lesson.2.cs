using System;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using ZenneNo.Versions;
using ZenneNo.Utilities;
using System.Threading;
using System.Windows;

namespace ZenneNo
{
	public class Lesson : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		private bool m_isUpdating;
		private bool m_isInstalled;
		private float m_updateProgress;

		public Lesson ()
		{
			UpdateCommand = new DelegateCommand(Update, CanUpdate);
			CancelDownload = new DelegateCommand(CancelDownloadFunc, CanCancel);
			RunCommand = new DelegateCommand(Run, CanRun);
		}

		public BitmapImage Icon { get; set; }
		public string Title { get; set; }
		public string Description { get; set; }
		public bool HasUpdate { get; set; }
		public bool ShouldShowAsLesson { get; set; }
		public bool IsInstalled
		{
			get
			{
				return m_isInstalled;
			}

			set
			{
				// Notifies only on a real change, so repeated sets do not cascade into Data
				// refreshes.
				if (m_isInstalled != value)
				{
					m_isInstalled = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInstalled)));
					Data.InstalledChanged();
				}
			}
		}
		public bool IsUpdating
		{
			get
			{
				return m_isUpdating;
			}
			set
			{
				if (m_isUpdating != value)
				{
					m_isUpdating = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdating)));
					// Updates includes lessons being updated, so its membership changes with this
					// flag.
					Data.UpdatesChanged();
				}
			}
		}
		public float UpdateProgress
		{
			get
			{
				return m_updateProgress;
			}
			set
			{
				// Progress does not affect any list, so Data is not notified.
				if (m_updateProgress != value)
				{
					m_updateProgress = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateProgress)));
				}
			}
		}
		public string UpdateText => IsInstalled ? "Update" : "Install";
		public ICommand UpdateCommand { get; set; }
		public ICommand CancelDownload { get; set; }
		public ICommand RunCommand { get; set; }
        public ZenneNo.Versions.Application AppData { get; set; }

		/// <summary>
		/// async void: a failure not caught here would have no other place to surface.
		/// </summary>
		public async void Update (object param)
		{
            try {
                await UpdateManager.UpdateLesson (this);
            } catch {
                // Something went wrong, is offline we're assuming
            }
        }

		public void CancelDownloadFunc (object param)
		{
			UpdateManager.CancelDownload(this);
			// Clears the flag here whatever the download manager does.
			IsUpdating = false;
		}

		public bool CanUpdate (object param) => HasUpdate && !IsUpdating;

		public bool CanCancel (object param) => true;

		public void Run (object param)
		{
			// Lessons that are not installed do nothing, although CanRun always allows the
			// command.
			if(IsInstalled)
			{
				Process.Start(AppData.Versions[AppData.Versions.Length - 1].ExecutableName);

				Mouse.OverrideCursor = Cursors.Wait;
				Thread.Sleep(5000);
				System.Windows.Application.Current.Shutdown();
			}
		}

		public bool CanRun (object param) => true;
	}

	/// <summary>
	/// Idle lessons and non-Lesson items get the default template.
	/// </summary>
	public class LessonDataTemplateSelector : System.Windows.Controls.DataTemplateSelector
	{
		public System.Windows.DataTemplate DefaultDataTemplate { get; set; }
		public System.Windows.DataTemplate UpdatingDataTemplate { get; set; }

		public override System.Windows.DataTemplate SelectTemplate (object item, System.Windows.DependencyObject container)
		{
			if (container is System.Windows.FrameworkElement)
			{
				if (item is Lesson lesson && lesson.IsUpdating)
				{
					return UpdatingDataTemplate;
				}
			}

			return DefaultDataTemplate;
		}
	}

}
