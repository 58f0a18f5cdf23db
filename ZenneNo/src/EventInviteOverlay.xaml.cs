/*
 * Drives an invitation panel that appears and disappears on EventsHandler signals and sends typed
 * invitees back through EventsHandler.RequestInviteeAddition. Participant counts pushed to
 * OnParticipantsValuesSet set how many invitations remain, and InviteButton_Clicked checks the
 * number of comma-separated entries against that before sending. The warning message and the panel
 * height change together: the warning uses the tallest height, the normal view a middle one, and
 * no-limit sessions a shorter one with the remaining count hidden. The three event subscriptions
 * are dropped when the hosting window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using ZenneNo.Localisation;

namespace ZenneNo
{
    public partial class EventInviteOverlay : UserControl
    {
        /// <summary>
        /// Remaining invitation slots, set only from participant updates; it stays zero until the
        /// first update, so outside no-limit mode any invite attempt before then shows the warning.
        /// </summary>
        private int m_NumberOfInvitationsAllowed;

        private const int m_OriginalHeight = 277;
        private const int m_OriginalHeightNoLimit = 230;
        private const int m_WarningHeight = 370;

        public EventInviteOverlay()
        {
            InitializeComponent();

            EventsHandler.OnEventInviteDisplay += Show;
            EventsHandler.OnEventInviteHide += Hide;
            EventsHandler.OnParticipantsValuesSet += OnParticipantsValuesSet;

            // No-limit mode is read once here for the layout; the other handlers read it again on
            // each call.
            if(EventsHandler.NoLimitLessonUpload)
            {
                OnNoLimitUsersInSession();
            }

            // These sources outlive the overlay and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            EventsHandler.OnEventInviteDisplay -= Show;
            EventsHandler.OnEventInviteHide -= Hide;
            EventsHandler.OnParticipantsValuesSet -= OnParticipantsValuesSet;
        }

        private void Show()
        {
            Visibility = Visibility.Visible;
        }

        private void Hide()
        {
            Visibility = Visibility.Hidden;
        }

        private void CloseButton_Clicked(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void InviteButton_Clicked(object sender, RoutedEventArgs e)
        {
            if(EventsHandler.NoLimitLessonUpload)
            {
                EventsHandler.RequestInviteeAddition(InviteeTextbox.Text); 
                InviteeTextbox.Text = string.Empty;
            }
            else if(CanInvite(InviteeTextbox.Text))
            {
                EventsHandler.RequestInviteeAddition(InviteeTextbox.Text);
                InviteeTextbox.Text = string.Empty;
            }
            else
            {
                ToggleWarningMessage(true);
            }
        }

        private void OnParticipantsValuesSet(int current, int maximum)
        {
            if (EventsHandler.NoLimitLessonUpload)
            {
                return;
            }

            string remainingText = LocalisationManager.Instance.Translate("Launcher_Session_RemainingNumberOfParticipants");
            remainingText += $": {current}/{maximum}";
            RemainingTextBlock.Text = remainingText;
            // For example, current 3 and maximum 5 leave 2 invitations allowed.
            m_NumberOfInvitationsAllowed = maximum - current;

            // A full or overfull session both sets the warning and hides the overlay, so the
            // warning is already in place if Show is raised later.
            if(current >= maximum)
            {
                ToggleWarningMessage(true);
                Hide();
            }
            else
            {
                ToggleWarningMessage(false);
            }
        }

        private bool CanInvite(string emailsText)
        {
            int numberOfEmails = emailsText.Replace(" ", "").Split(',').Length;
            return numberOfEmails <= m_NumberOfInvitationsAllowed;
        }

        private void ToggleWarningMessage(bool show)
        {
            if(show)
            {
                MainPanel.Height = m_WarningHeight;
                string maximumParticipantText = LocalisationManager.Instance.Translate("Launcher_Session_InviteLimitMessage");
                // $X in the translated text becomes the remaining slot count, e.g. 2.
                maximumParticipantText = maximumParticipantText.Replace("$X", m_NumberOfInvitationsAllowed.ToString());
                MaximumParticipantsTextBlock.Text = maximumParticipantText;
                MaximumParticipantsMessageContainer.Visibility = Visibility.Visible;
            }
            else
            {
                MainPanel.Height = m_OriginalHeight;
                MaximumParticipantsMessageContainer.Visibility = Visibility.Hidden;
            }
        }

        private void OnNoLimitUsersInSession()
        {
            RemainingTextBlock.Visibility = Visibility.Hidden;
            MainPanel.Height = m_OriginalHeightNoLimit;
        }
    }
}
