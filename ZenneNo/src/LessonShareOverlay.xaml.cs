/*
 * Shows a lesson's share code and lets the user pick who can open its link, saving a changed scope
 * back to the lesson. The lesson-share event calls Show, which fills the code box, rebuilds the
 * dropdown according to whether the user has an organisation, and selects the entry that matches
 * the lesson's current scope. Choosing an entry rewrites the text of the single inline warning
 * created in the constructor. Copying puts the code on the clipboard and plays a notification
 * storyboard, which Hide stops before collapsing the overlay. Save compares the chosen scope with
 * the lesson's scope and asks for an update only when they differ.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using ZenneNo.Localisation;
using ZenneNo.Shared;


namespace ZenneNo
{
    public partial class LessonShareOverlay : UserControl
    {
        #region Private Member Variables
        private Storyboard m_CopyNotificationStoryboard;
        /// <summary>
        /// Warning text keyed by dropdown position: 0 is the organisation entry and 1 is the public
        /// entry, which is the order Show adds them in when the user has an organisation.
        /// </summary>
        private Dictionary<int, string> m_LinkWarningsDict = new Dictionary<int, string>();
        private Project m_Lesson;
        private int m_Index;
        private string m_NoOrganisationWarning;
        #endregion
        
        public LessonShareOverlay()
        {
            InitializeComponent();

            LessonsHandler.OnShareLesson += Show;

            m_NoOrganisationWarning = LocalisationManager.Instance.Translate("Launcher_LessonShareOverlay_WarningMessage_AnyLinkView_NoOrganisation");
            // Creates the inline warning up front so that entry 0 of the container's list exists
            // before any selection; the selection handler then only rewrites its description.
            LessonLinkMessageBox.AddMessage(MessageBox.MessageTypeEnum.WARNING, MessageBox.MessageScopeEnum.IN_LINE, string.Empty);

            m_CopyNotificationStoryboard = (Storyboard)FindResource("CopyNotificationStoryboard");

            SetupWarningMessages();

            // These sources outlive the overlay and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            LessonsHandler.OnShareLesson -= Show;
        }
        
        private void Show(Project lessonToShare)
        {
            Visibility = Visibility.Visible;
            m_Lesson = lessonToShare;
            LessonCodeDisplayBox.Text = m_Lesson.Info.ShareID;
            
            // Cleared first so that repeated shows do not stack entries. Clearing also drops the
            // selection, which is why the selection handler ignores a negative index.
            LessonLinkDropdown.Items.Clear();

            if (Data.Instance.PlatformUser.HasOrganisation)
            {
                ComboBoxItem organisationItem = new ComboBoxItem()
                {
                    Name = "Organisation",
                    DataContext = LessonShareScope.OrganisationAll,
                    Content = LocalisationManager.Instance.Translate("Launcher_LessonShareOverlay_AnyWithLinkInOrganisation"),
                };
                ComboBoxItem publicItem = new ComboBoxItem()
                {
                    Name = "Public",
                    DataContext = LessonShareScope.AnyoneWithLink,
                    Content = LocalisationManager.Instance.Translate("Launcher_LessonShareOverlay_AnyWithLink"),
                };
                    

                LessonLinkDropdown.Items.Add(organisationItem);
                LessonLinkDropdown.Items.Add(publicItem);

                // Maps the lesson's scope onto a dropdown position by subtracting an offset from
                // the scope's numeric enum value. Any scope not listed in the switch keeps 0, the
                // organisation entry.
                int index = 0;
                switch (m_Lesson.Info.ShareScope)
                {
                    case LessonShareScope.Users:
                        index = (int)m_Lesson.Info.ShareScope - 1;
                        break;
                    case LessonShareScope.OrganisationAll:
                    case LessonShareScope.AnyoneWithLink:
                        index = (int)m_Lesson.Info.ShareScope - 2;
                        break;
                }
                LessonLinkDropdown.SelectedIndex = index;
            }
            else
            {
                ComboBoxItem publicItem = new ComboBoxItem()
                {
                    Name = "Public",
                    DataContext = LessonShareScope.AnyoneWithLink,
                    Content = LocalisationManager.Instance.Translate("Launcher_LessonShareOverlay_AnyWithLink"),
                };
                    
                LessonLinkDropdown.Items.Add(publicItem);

                // Only the public entry exists here, and the selection handler shows the
                // no-organisation warning for it instead of reading the dictionary.
                LessonLinkDropdown.SelectedIndex = 0;
            }
        }

        private void Hide()
        {
            StopStoryboard();
            Visibility = Visibility.Collapsed;
        }

        #region --- Functionality ---

        private void SetupWarningMessages()
        {
            m_LinkWarningsDict.Add(0, LocalisationManager.Instance.Translate("Launcher_LessonShareOverlay_WarningMessage_OrganisationLinkView"));
            m_LinkWarningsDict.Add(1, LocalisationManager.Instance.Translate("Launcher_LessonShareOverlay_WarningMessage_AnyLinkView"));
        }

        private void StopStoryboard()
        {
            m_CopyNotificationStoryboard.Stop(this);
        }        
        #endregion


        #region --- UI Events ---

        private void CloseShareOverlayButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void CopyLessonCodeButton_Click(object sender, RoutedEventArgs e)
        {
            // A blank code is skipped, so the clipboard is left untouched and no notification
            // plays.
            if(string.IsNullOrWhiteSpace(LessonCodeDisplayBox.Text))
            {
                return;
            }

            Clipboard.SetText(LessonCodeDisplayBox.Text);
            // Started as controllable so that Stop in Hide can halt it if the overlay closes
            // mid-animation.
            m_CopyNotificationStoryboard.Begin(this, true);
        }

        private void LessonLinkDropdown_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            m_Index = LessonLinkDropdown.SelectedIndex;
            if (m_Index < 0)
            {
                return;
            }

            if (!Data.Instance.PlatformUser.HasOrganisation)
            {
                LessonLinkMessageBox.MessageBoxesList[0].Description = m_NoOrganisationWarning;
                return;
            }

            LessonLinkMessageBox.MessageBoxesList[0].Description = m_LinkWarningsDict[m_Index];

        }

        private void CancelLinkChangesButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void SaveLinkChangesButton_Click(object sender, RoutedEventArgs e)
        {
            var comboBoxItem = (ComboBoxItem)LessonLinkDropdown.SelectedItem;
            // Each entry carries its scope in DataContext, so the choice is read directly rather
            // than translated back from the index.
            var selectedScope = (LessonShareScope)comboBoxItem.DataContext;

            if (m_Lesson.Info.ShareScope != selectedScope)
            {
                // Not awaited, so the overlay hides while the update may still be running.
                m_Lesson.UpdateLessonShareSettingsAsync(selectedScope);
            }

            Hide();
        }
        #endregion
    }
}
