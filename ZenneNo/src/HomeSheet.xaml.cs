/*
 * Fills a home banner from the lesson that Data ranks highest, sets its image, title and
 * description, and shows exactly one of three buttons: launch, go-to or learn-more. The banner is
 * rebuilt when the sheet is constructed and on every visibility change, so it tracks lesson data
 * between showings. The sheet subscribes to the page manager's page-change event and to its own
 * visibility event, and drops both when its containing window closes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenneNo.Shared;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for HomeSheet.xaml
    /// </summary>
    public partial class HomeSheet : UserControl
    {
        /// <summary>
        /// Holds whichever command was bound last; each rebuild that reaches a button setup
        /// replaces it.
        /// </summary>
        public ICommand OpenLessonInfoCommand;

        public HomeSheet()
        {
            InitializeComponent();
            InitializeContent();
            PagesManager.Instance.OnChangePage += OnPageOpened;
            this.IsVisibleChanged += HomeSheet_IsVisibleChanged;

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            PagesManager.Instance.OnChangePage -= OnPageOpened;
            this.IsVisibleChanged -= HomeSheet_IsVisibleChanged;
        }

        /// <summary>
        /// Opened is tested first, so moving from Home to another page calls only OnClose, and
        /// moving to Home calls only OnOpen.
        /// </summary>
        void OnPageOpened(PageType opened, PageType closed)
        {
            if (opened == PageType.Home) OnOpen();
            else if (closed == PageType.Home) OnClose();
        }

        void OnOpen()
        {

        }

        void OnClose()
        {

        }

        private void InitializeContent()
        {
            // With no lesson nothing is touched, so the banner keeps whatever an earlier rebuild
            // set.
            var lesson = Data.Instance.GetLessonWithHighestPriority();

            if (lesson != null)
            {
                if (Data.IsTeachingAppLesson(lesson))
                {
                    // The welcome title shows no lesson image, so an earlier lesson's is cleared.
                    HomeBackgroundImage.Source = null;
                    HomeBackgroundTitle.Text = "Welcome To Edify!";
                    SetLessonCreatorButton(lesson);
                }
                else
                {
                    // Only the first image is used; a lesson without images clears the background.
                    HomeBackgroundImage.Source = lesson.HasImages ? lesson.Images[0] : null;
                    HomeBackgroundTitle.Text = lesson.Title;
                    EnableGoToLessonButton(lesson);
                }

                // An empty spotlight text falls back to the synopsis, so a lesson with
                // SpotlightDescription "" shows its Synopsis.
                HomeBackgroundDescription.Text = lesson.SpotlightDescription.Length > 0 ?
                    lesson.SpotlightDescription : lesson.Synopsis;
            }
        }

        private void SetLessonCreatorButton(Lesson lesson)
        {
            // An installed lesson gets the launch button; no command for it is bound here.
            if (lesson.IsInstalled)
            {
                HomeBackgroundLaunchButton.Visibility = Visibility.Visible;
                HomeBackgroundGoToButton.Visibility = Visibility.Hidden;
                HomeBackgroundLearnMoreButton.Visibility = Visibility.Hidden;
            }
            else
            {
                HomeBackgroundLearnMoreButton.Visibility = Visibility.Visible;
                HomeBackgroundLaunchButton.Visibility = Visibility.Hidden;
                HomeBackgroundGoToButton.Visibility = Visibility.Hidden;

                // Learn-more opens the teacher tab from home rather than this lesson's info page.
                OpenLessonInfoCommand = new DelegateCommand(x =>
                {
                    Data.Instance.GoToEdifyTeacherTabFromHome_Invoke();
                }, null);

                HomeBackgroundLearnMoreButton.Command = OpenLessonInfoCommand;
            }
        }

        private void EnableGoToLessonButton(Lesson lesson)
        {
            // The closure captures this lesson, so the button keeps pointing at it until the next
            // rebuild.
            OpenLessonInfoCommand = new DelegateCommand(x =>
            {
                Data.Instance.DisplayLessonInfo(lesson, false);
            }, null);

            HomeBackgroundGoToButton.Command = OpenLessonInfoCommand;
            HomeBackgroundGoToButton.Content = "Go to " + lesson.Title;
            HomeBackgroundGoToButton.Visibility = Visibility.Visible;
            HomeBackgroundLaunchButton.Visibility = Visibility.Hidden;
            HomeBackgroundLearnMoreButton.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Fires on both showing and hiding, so the content is rebuilt in both cases.
        /// </summary>
        private void HomeSheet_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitializeContent();
        }
    }
}
