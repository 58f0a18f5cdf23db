/*
 * Shows a lesson's details when an event asks for a lesson to be displayed, and hides them on the
 * hide event or the close button. Show finds the lesson among the loaded projects by share ID,
 * fills in the title, description, counts, creation date and thumbnail, and keeps the ID for the
 * copy button. The copy button puts that ID on the clipboard and plays a notification animation,
 * which Hide stops after clearing the ID. The constructor subscribes to the static lesson events,
 * and those subscriptions are removed when the hosting window closes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

using Serilog;

using ZenneNo.Logger;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for LessonInfoOverlay.xaml
    /// </summary>
    public partial class LessonInfoOverlay : UserControl
    {
        /// <summary>
        /// Fetched once in the constructor; FindResource throws if the XAML lacks this key, so
        /// construction would fail.
        /// </summary>
        Storyboard m_CopyNotificationStoryboard;
        /// <summary>
        /// Set by Show only after a project matches, and cleared by Hide.
        /// </summary>
        string m_LessonShareID;
        private readonly ILogger m_Logger;

        public LessonInfoOverlay()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<LessonInfoOverlay>();
            InitializeComponent();

            EventsHandler.OnEventLessonDisplay += Show;
            EventsHandler.OnEventLessonHide += Hide;
            m_CopyNotificationStoryboard = (Storyboard)FindResource("CopyNotificationStoryboard");

            // These sources outlive the overlay and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            EventsHandler.OnEventLessonDisplay -= Show;
            EventsHandler.OnEventLessonHide -= Hide;
        }

        private void Show(Event eventToShow)
        {
            // When no project matches, the overlay and the stored ID stay as they were, so the
            // copy button copies the lesson shown.
            Project proj = Data.Instance.Projects.FirstOrDefault(x => x.Info?.ShareID == eventToShow.ShareID);
            if (proj == null)
                return;

            m_LessonShareID = eventToShow.ShareID;

            TitleText.Text = proj.Info.Title;
            DescriptionText.Text = proj.Info.Description;
            // A null Screenshots list counts as zero attachments.
            AttachmentsCount.Text = proj.Info.Screenshots != null ? proj.Info.Screenshots.Count.ToString() : "0";
            ScenesCount.Text = proj.NumScenes.ToString();

            // The stored creation string is parsed by the helper, moved to local time and shown in
            // the current culture's short date form.
            CreatedDate.Text = DateTimeHelper.TryParseDateTime(proj.Info.CreationDate).ToLocalTime().ToShortDateString();
            if (proj.Thumbnail == null)
            {
                // Without its own thumbnail, the project gets a default one through a callback; an
                // exception from setting the image is logged, not raised.
                Data.Instance.EnvironmentThumbnailData.RequestDefaultThumbnail((BitmapImage thumbnail) =>
                {
                    try
                    {
                        Thumbnail.Source = thumbnail;
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error($"{nameof(Show)} - Thumbnail access error {e}");
                    }
                });
            }
            else
            {
                Thumbnail.Source = proj.Thumbnail;
            }

            Visibility = Visibility.Visible;
        }

        private void Hide()
        {
            m_LessonShareID = null;
            StopStoryboard();
            this.Visibility = Visibility.Hidden;
        }

        private void StopStoryboard()
        {
            m_CopyNotificationStoryboard.Stop(this);
        }

        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void DownloadButton_Clicked(object sender, RoutedEventArgs e)
        {
        }

        private void CopyLessonIDButton_Clicked(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(m_LessonShareID);
            // Passing true makes the storyboard controllable, which Stop(this) in Hide needs; each
            // click restarts it from the beginning.
            m_CopyNotificationStoryboard.Begin(this, true);
        }
    }
}
