using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Threading;
using System.IO;

namespace ZenneNo
{
	public class Project
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public string Filename { get; set; }
		public DateTime CreationDate { get; set; }
		public int NumAttachments { get; set;  }
		public ICommand RunCommand { get; set; }
		public ICommand DeleteCommand { get; set; }

		public Project ()
		{
			RunCommand = new DelegateCommand(Run, CanRun);
			DeleteCommand = new DelegateCommand(Delete, CanDelete);
		}

		public void Run (object param)
		{
			// Passes the file name without extension, not the full path. It is quoted so that
			// names with spaces stay one argument.
			Process.Start(Data.Instance.FindTeachingAppExecutable(), string.Format("\"{0}\"", Name));
		
			Mouse.OverrideCursor = Cursors.Wait;
			Thread.Sleep(10000);
			Mouse.OverrideCursor = Cursors.Wait;

			System.Windows.Application.Current.Shutdown();
		}

		public bool CanRun (object param) => true;

		public void Delete (object param)
		{
			if (ConfirmationDialog.ShowModal("Are you sure you want to delete this project?", Name, "Delete"))
			{
				// The list is rebuilt from disk after the file is removed.
				File.Delete(Filename);
				Data.ProjectsChanged();
			}
		}

		public bool CanDelete (object param) => true;
	}

}
