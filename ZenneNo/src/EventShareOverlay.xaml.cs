/*
 * Pop-up panel that shows an event's ID and share ID whenever EventsHandler raises OnEventShare,
 * and lets the user copy either one to the clipboard. Each copy plays a notification storyboard,
 * and closing the panel stops it before collapsing.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace ZenneNo
{
	public partial class EventShareOverlay : UserControl
	{
		private Storyboard m_CopyNotificationStoryboard;

		public EventShareOverlay()
		{
			InitializeComponent();

			EventsHandler.OnEventShare += Show;

			m_CopyNotificationStoryboard = (Storyboard)FindResource("CopyNotificationStoryboard");

			// These sources outlive the overlay and hold it, so it leaves them when its window closes
			Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
		}

		private void OnWindowClosed(object sender, System.EventArgs e)
		{
			EventsHandler.OnEventShare -= Show;
		}

		/// <summary>
		/// Overwrites both boxes every time, so a second share replaces the first without closing.
		/// </summary>
		private void Show(Event eventToShare)
		{
			Visibility = Visibility.Visible;

			EventCodeDisplayBox.Text = eventToShare.ID;
			LessonCodeDisplayBox.Text = eventToShare.ShareID;
		}

		private void Hide()
		{
			StopStoryboard();

			Visibility = Visibility.Collapsed;
		}

		private void StopStoryboard()
		{
			// Stopping with this owner works because Begin uses the same owner with isControllable
			// true.
			m_CopyNotificationStoryboard.Stop(this);
		}

		private void CloseShareOverlayButton_Click(object sender, RoutedEventArgs e)
		{
			Hide();
		}

		private void CopyEventCodeButton_Click(object sender, RoutedEventArgs e)
		{
			// A blank code, such as before any share, copies nothing and shows no notification.
			if (string.IsNullOrWhiteSpace(EventCodeDisplayBox.Text))
			{
				return;
			}

			Clipboard.SetText(EventCodeDisplayBox.Text);
			m_CopyNotificationStoryboard.Begin(this, isControllable: true);
		}

		private void CopyLessonCodeButton_Click(object sender, RoutedEventArgs e)
		{
			if (string.IsNullOrWhiteSpace(LessonCodeDisplayBox.Text))
			{
				return;
			}

			Clipboard.SetText(LessonCodeDisplayBox.Text);
			m_CopyNotificationStoryboard.Begin(this, isControllable: true);
		}
	}
}
