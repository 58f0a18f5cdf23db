/*
 * Shows a bar with the number of selected lessons and projects, and lets the user delete or clear
 * that selection. Selection events from the static LessonsHandler refresh the "N Selected" text.
 * Any select shows the bar, any reset hides it, and an unselect hides it only once the combined
 * count reaches zero. Delete opens a confirmation popup whose command deletes the selected local
 * projects and lessons, rescans installed content and resets the selection. The control also
 * serves as a multi-value converter that passes its bound values through as an array.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Globalization;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Data;

using Serilog;

using ZenneNo.Shared;
using ZenneNo.Logger;
using ZenneNo.Localisation;

namespace ZenneNo
{
    public partial class OverlayBar : UserControl, IMultiValueConverter
    {
        /// <summary>
        /// Handed to the confirmation popup in DeleteButton_Click; its action is OnConfirmDelete.
        /// </summary>
        private ICommand m_ConfirmDeleteCommand;
        private readonly ILogger m_Logger;

        public OverlayBar()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<OverlayBar>();
            InitializeComponent();

            LessonsHandler.OnSelectLesson += LessonsHandler_OnSelectLesson;
            LessonsHandler.OnUnselectLesson += LessonsHandler_OnUnselectLesson;
            LessonsHandler.OnResetLesson += LessonsHandler_OnResetLesson;

            LessonsHandler.OnSelectProject += LessonsHandler_OnSelectProject;
            LessonsHandler.OnUnselectProject += LessonsHandler_OnUnselectProject;
            LessonsHandler.OnResetProject += LessonsHandler_OnResetProject;

            // Commands
            m_ConfirmDeleteCommand = new DelegateCommand(OnConfirmDelete, null);

            // The bar starts hidden, while the text already reflects any selection LessonsHandler
            // holds.
            ToggleOverlayBar(false);
            UpdateSelectedText();

            // These sources outlive the overlay and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            LessonsHandler.OnSelectLesson -= LessonsHandler_OnSelectLesson;
            LessonsHandler.OnUnselectLesson -= LessonsHandler_OnUnselectLesson;
            LessonsHandler.OnResetLesson -= LessonsHandler_OnResetLesson;

            LessonsHandler.OnSelectProject -= LessonsHandler_OnSelectProject;
            LessonsHandler.OnUnselectProject -= LessonsHandler_OnUnselectProject;
            LessonsHandler.OnResetProject -= LessonsHandler_OnResetProject;
        }

        public void ToggleOverlayBar(bool show)
        {
            // Hidden rather than Collapsed, so the panel keeps its layout space while invisible.
            OverlayBarPanel.Visibility = (show == true) ? Visibility.Visible : Visibility.Hidden;
        }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding target receives a copy of the incoming values array; two bound values
            // arrive as an object[] of length 2.
            return values.Clone();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The conversion works one way only; writing back to the sources throws.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lessons and projects are counted together; 2 lessons and 1 project give 3.
        /// </summary>
        private int GetSelectedCount()
        {
            int nbSelected = 0;
            nbSelected += LessonsHandler.SelectedLessons.Count;
            nbSelected += LessonsHandler.SelectedProjects.Count;
            return nbSelected;
        }

        private void UpdateSelectedText()
        {
            var nbSelected = GetSelectedCount();
            // A count of zero clears the text instead of showing "0 Selected".
            SelectedText.Text = nbSelected > 0 ? $"{nbSelected} Selected" : string.Empty;
        }

        private void LessonsHandler_OnResetLesson(Lesson lesson)
        {
            // A reset hides the bar without checking the count, then the text is recomputed from
            // the handler's collections.
            ToggleOverlayBar(false);
            UpdateSelectedText();
        }

        private void LessonsHandler_OnUnselectLesson(Lesson lesson)
        {
            UpdateSelectedText();
            int nbSelected = GetSelectedCount();
            // The bar stays up while anything remains selected; unselecting one of 3 leaves it
            // visible with "2 Selected".
            if (nbSelected < 1)
            {
                ToggleOverlayBar(false);
            }
        }

        private void LessonsHandler_OnSelectLesson(Lesson lesson)
        {
            UpdateSelectedText();
            ToggleOverlayBar(true);
        }

        private void LessonsHandler_OnResetProject(Project proj)
        {
            ToggleOverlayBar(false);
            UpdateSelectedText();
        }

        private void LessonsHandler_OnUnselectProject(Project proj)
        {
            UpdateSelectedText();
            int nbSelected = GetSelectedCount();
            if (nbSelected < 1)
            {
                ToggleOverlayBar(false);
            }
        }

        private void LessonsHandler_OnSelectProject(Project proj)
        {
            UpdateSelectedText();
            ToggleOverlayBar(true);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            string text = LocalisationManager.Instance.Translate("Launcher_Lesson_DeleteLocalConfirmation");
            Data.Instance.ShowPopup(text, m_ConfirmDeleteCommand, null);
        }

        private void OnConfirmDelete(object obj)
        {
            try
            {
                // Projects are deleted before lessons; an exception from either is logged and
                // skips the rest of the deletion, but the finally block still rescans and clears
                // the selection.
                LessonsHandler.DeleteSelectedLocalProjects();
                LessonsHandler.DeleteSelectedLocalLessons();
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(OnConfirmDelete)} - Error deleting lesson :{e}");
            }
            finally
            {
                // RefreshAfterDeletion is not awaited, so ResetSelection runs before the rescan
                // starts.
                RefreshAfterDeletion();
                LessonsHandler.ResetSelection();
            }
        }

        /// <summary>
        /// Recursively sets every file under dir to Normal attributes, handling subfolders before
        /// the folder's own files. A failure is logged and skips the rest of the folder where it
        /// happened, while the parent folder carries on.
        /// </summary>
        private void SetAttributesNormal(DirectoryInfo dir)
        {
            try
            {
                foreach (var subDir in dir.GetDirectories())
                    SetAttributesNormal(subDir);
                foreach (var file in dir.GetFiles())
                {
                    file.Attributes = FileAttributes.Normal;
                }
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(SetAttributesNormal)} - Error setting attribute normal : {e}");
            }
        }

        private void ConfirmButton_Click(object sender, RoutedEventArgs e)
        {
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Cancel deletes nothing; it only clears the selection held by LessonsHandler.
            LessonsHandler.ResetSelection();
        }

        private async void RefreshAfterDeletion()
        {
            // The rescan runs 100 ms after deletion returns, once the await resumes.
            await Task.Delay(100);
            Data.Instance.RescanInstalled();
        }
    }
}
