using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using ZenneNo.Utilities;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for MainPage.xaml.
    /// </summary>
    public partial class MainPage
    {
        public MainPage()
        {
            InitializeComponent();

            // If we don't have the lesson creator, default to updates.
            if (!Data.Instance.LessonCreatorInstalled)
            {
                UpdatesToggle.IsChecked = true;
                SyncSheets();
            }
        }

        private void TutorialsButton_OnClick(object sender, RoutedEventArgs e)
        {
            UrlHelper.LaunchWebsite("tutorials");
        }

        private void ProfileButton_OnClick(object sender, RoutedEventArgs e)
        {
            UrlHelper.LaunchWebsite("profile");
        }

        private void LogOutButton_OnClick(object sender, RoutedEventArgs e)
        {
            (Window.GetWindow(this) as MainWindow)?.ShowLoginPage();
        }

        private void ProjectsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            SyncSheets();
        }

        private void LessonsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            Data.Instance.NumNewLessons = 0;
            Data.InstalledChanged();
            SyncSheets();
        }

        private void UpdatesToggle_OnClick(object sender, RoutedEventArgs e)
        {
            SyncSheets();
        }

        private void SyncSheets()
        {
            SyncSheet(ProjectsToggle, ProjectsSheet);
            SyncSheet(LessonsToggle, LessonsSheet);
            SyncSheet(UpdatesToggle, UpdatesSheet);
        }

        private static void SyncSheet(ToggleButton toggle, UIElement sheet)
        {
            if (sheet != null)
            {
                var visible = toggle?.IsChecked ?? false;
                sheet.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
