/*
 * Implements a single reusable popup whose content is set by request events raised on
 * Data.Instance. Each show variant fills the title, description, button labels and the two stored
 * commands, sets which buttons are visible and then makes the control visible; all but the retry
 * variant go through SetTextAndCommands. A button click hides the popup before running the command
 * stored for that button, while the hide request event hides it without running any command.
 * Subscriptions to Data.Instance are removed when the hosting window closes.
 */
using ZenneNo.Localisation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for GenericPopup.xaml
    /// </summary>
    public partial class GenericPopup : UserControl
    {
        /// <summary>
        /// Button labels are translated on every read, so a language change between popups is
        /// picked up; a missing translation becomes an empty label.
        /// </summary>
        string m_OKText
        {
            get => LocalisationManager.Instance.Translate("General_OK") ?? "";
        }

        string m_ConfirmText
        {
            get => LocalisationManager.Instance.Translate("General_Confirm") ?? "";
        }

        string m_CancelText
        {
            get => LocalisationManager.Instance.Translate("General_Cancel") ?? "";
        }

        string m_RetryText
        {
            get => LocalisationManager.Instance.Translate("Launcher_Lesson_Retry") ?? "";
        }

        /// <summary>
        /// Commands run by the buttons; each show request overwrites both, so a click runs the
        /// commands of the popup currently shown.
        /// </summary>
        public ICommand ConfirmCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        /// <summary>
        /// The description shown until a popup request replaces it.
        /// </summary>
        public string Text
        {
            get => DescriptionText.Text;
            set => DescriptionText.Text = value;
        }

        public GenericPopup()
        {
            InitializeComponent();

            Data.Instance.PopupRequestOneButton += ShowPopupOneButton;
            Data.Instance.PopupRequest += ShowPopup;
            Data.Instance.PopupHideRequest += HidePopup;
            Data.Instance.PopupRequestRetry += ShowRetryPopup;
            Data.Instance.PopupRequestCustomConfirmation += ShowPopupCustomConfirmation;
            Data.Instance.PopupRequestCustomConfirmationAndTitle += ShowPopupCustomConfirmationAndTitle;

            // These sources outlive the popup and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }


        private void OnWindowClosed(object sender, System.EventArgs e)
        {
           Data.Instance.PopupRequestOneButton -= ShowPopupOneButton;
           Data.Instance.PopupRequest -= ShowPopup;
           Data.Instance.PopupHideRequest -= HidePopup;
           Data.Instance.PopupRequestRetry -= ShowRetryPopup;
           Data.Instance.PopupRequestCustomConfirmation -= ShowPopupCustomConfirmation;
           Data.Instance.PopupRequestCustomConfirmationAndTitle -= ShowPopupCustomConfirmationAndTitle;
        }

        /// <summary>
        /// Standard two-button form with translated Confirm and Cancel labels and no title.
        /// </summary>
        public void ShowPopup(string description, ICommand confirmButtonCMD, ICommand cancelButtonCMD)
        {
            SetTextAndCommands(string.Empty, description, m_ConfirmText, m_CancelText, confirmButtonCMD, cancelButtonCMD);
            ConfirmButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        public void ShowPopupOneButton(string description, ICommand confirmButtonCMD)
        {
            // The cancel label and command are cleared even though the button is hidden, so no
            // command from an earlier popup lingers on it.
            SetTextAndCommands(string.Empty, description, m_OKText, string.Empty, confirmButtonCMD, null);
            ConfirmButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Hidden;
            Visibility = Visibility.Visible;
        }

        public void ShowPopupCustomConfirmation(string description, string confirmButtonText, ICommand confirmButtonCMD, ICommand cancelButtonCMD)
        {
            SetTextAndCommands(string.Empty, description, confirmButtonText, m_CancelText, confirmButtonCMD, cancelButtonCMD);
            ConfirmButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// The only show variant that passes a title through; every other one clears or hides it.
        /// </summary>
        public void ShowPopupCustomConfirmationAndTitle(string title, string description, string confirmButtonText, ICommand confirmButtonCMD, ICommand cancelButtonCMD)
        {
            SetTextAndCommands(title, description, confirmButtonText, m_CancelText, confirmButtonCMD, cancelButtonCMD);
            ConfirmButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
            Visibility = Visibility.Visible;
        }

        public void ShowRetryPopup(string description, ICommand confirmButtonCMD, ICommand cancelButtonCMD)
        {
            // This does not go through SetTextAndCommands, so it hides the title a previous popup
            // may have shown.
            TitleText.Visibility = Visibility.Collapsed;
            Visibility = Visibility.Visible;
            DescriptionText.Text = description;
            ConfirmCommand = confirmButtonCMD;
            CancelCommand = cancelButtonCMD;
            // The confirm button carries the retry label here, so confirmButtonCMD is the action
            // behind it.
            ConfirmButton.Content = m_RetryText;
            CancelButton.Content = m_CancelText;
            ConfirmButton.Visibility = Visibility.Visible;
            CancelButton.Visibility = Visibility.Visible;
        }

        private void SetTextAndCommands(string title, string description, string confirmText, string cancelText, ICommand confirmCMD, ICommand cancelCMD)
        {
            TitleText.Text = title;
            DescriptionText.Text = description;
            ConfirmButton.Content = confirmText;
            CancelButton.Content = cancelText;
            ConfirmCommand = confirmCMD;
            CancelCommand = cancelCMD;
            // A null, empty or whitespace title collapses the title row, so it takes no space
            // instead of leaving a gap.
            TitleText.Visibility = string.IsNullOrWhiteSpace(title) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void CancelButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Hiding comes first so that a command which itself requests another popup leaves that
            // new popup visible instead of having it hidden right after.
            HidePopup();
            // Null-conditional because the one-button variant stores no cancel command.
            CancelCommand?.Execute(sender);
        }

        private void ConfirmButton_Clicked(object sender, RoutedEventArgs e)
        {
            HidePopup();
            ConfirmCommand?.Execute(sender);
        }

        private void HidePopup()
        {
            // Hidden rather than Collapsed keeps the control's layout space while it is not shown.
            Visibility = Visibility.Hidden;
        }
    }
}
