/*
 * Click handlers for the projects and lessons toggles. Both end in SyncSheets, and SyncSheet maps
 * one toggle's checked state onto its sheet's visibility.
 */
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
        private void ProjectsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            SyncSheets();
        }

        private void LessonsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            // Clears the count that UpdateManager raises after each install before
            // Data.InstalledChanged runs.
            Data.Instance.NumNewLessons = 0;
            Data.InstalledChanged();
            SyncSheets();
        }

        private static void SyncSheet(ToggleButton toggle, UIElement sheet)
        {
            if (sheet != null)
            {
                // A null toggle, or an IsChecked of null or false, collapses the sheet; a null
                // sheet is skipped.
                var visible = toggle?.IsChecked ?? false;
                sheet.Visibility = visible ? Visibility.Visible : Visibility.Collapsed;
            }
        }
    }
}
