/*
 * Shows an overlay listing event participants who were dropped, either for having no account or
 * for not being in the organisation. Shared Data.Instance events open and close it. ShowPopup
 * stores both name arrays and picks which one to show. SyncDisplay then rebuilds ParticipantsList
 * and the localised title and note from that array. When both arrays have entries, a combobox lets
 * the user switch between them through Filter_OptionChanged, and confirming hides the overlay
 * before running the caller's command.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ZenneNo.Localisation;

namespace ZenneNo
{
    //Enum to define the current type of participant to show
    enum ParticipantTypeEnum
    {
        Unregistered,
        AccessDenied
    }

    public partial class EventParticipantsPopup : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Chooses which of the two stored arrays SyncDisplay copies into the list; ShowPopup and
        /// the combobox handler set it.
        /// </summary>
        private ParticipantTypeEnum m_CurrentParticipantType;

        ObservableCollection<EventUnauthorisedParticipant> m_ParticipantsList = new ObservableCollection<EventUnauthorisedParticipant>();
        /// <summary>
        /// The setter raises PropertyChanged only when the collection is replaced; the methods
        /// below just Clear and Add on the same instance and rely on the collection's own change
        /// notifications.
        /// </summary>
        public ObservableCollection<EventUnauthorisedParticipant> ParticipantsList
        {
            get { return m_ParticipantsList; }
            set 
            {
                m_ParticipantsList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ParticipantsList"));
            }
        }

        /// <summary>
        /// Replaced on every ShowPopup call without any change notification; it is only read when
        /// confirm is clicked.
        /// </summary>
        public ICommand ConfirmCommand { get; set; }

        /// <summary>
        /// Each read translates again, and a missing translation yields an empty string rather than
        /// null.
        /// </summary>
        public string NoAccountTitle => LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_RemovedParticipants_NoAc_Title") ?? "";
        public string NoAccountNote  => LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_RemovedParticipants_NoAc_Note")  ?? "";
        public string NotInOrgTitle  => LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_RemovedParticipants_NotInOrg_Title") ?? "";
        public string NotInOrgNote   => LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_RemovedParticipants_NotInOrg_Note")  ?? "";

        //These 2 variables are saved per session, while the popup is opened
        private string[] m_UnregisteredUsers;
        private string[] m_AccessDeniedAccounts;


        public EventParticipantsPopup()
        {
            InitializeComponent();


            Data.Instance.EventParticipantsPopupRequest += ShowPopup;
            Data.Instance.EventParticipantsPopupHideRequest += HidePopup;

            // These sources outlive the overlay and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }
        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            Data.Instance.EventParticipantsPopupRequest -= ShowPopup;
            Data.Instance.EventParticipantsPopupHideRequest -= HidePopup;
        }

        //Called from the outside
        public void ShowPopup(string[] unregisteredUsers, string[] accessDeniedAccounts, ICommand confirmButtonCMD)
        {
            m_UnregisteredUsers = unregisteredUsers;
            m_AccessDeniedAccounts = accessDeniedAccounts;

            //we want filtering if both of them have accounts, otherwise we just display the first (it should be the only) list, without filtering
            bool unregisteredHasAccounts = m_UnregisteredUsers.Length > 0;
            // Both arrays must be non-null, since Length is read directly. If both are empty, the
            // type falls to AccessDenied below, the combobox stays collapsed, and an empty list
            // shows the not-in-organisation texts.
            bool accessDeniedHasAccounts = m_AccessDeniedAccounts.Length > 0;



            FilterCombobox.Visibility = unregisteredHasAccounts && accessDeniedHasAccounts ? Visibility.Visible : Visibility.Collapsed;

            //Checking which type of participant we are gonna start with. Doing it this way to prioritize Unregistered
            if (unregisteredHasAccounts)
            {
                m_CurrentParticipantType = ParticipantTypeEnum.Unregistered;
                // Resets the combobox to its first option so it matches the type chosen here;
                // starting with AccessDenied leaves the index untouched, which only happens while
                // the combobox is collapsed.
                FilterCombobox.SelectedIndex = 0;
            }
            else
                m_CurrentParticipantType = ParticipantTypeEnum.AccessDenied;

            ConfirmCommand = confirmButtonCMD;
            ConfirmButton.Visibility = Visibility.Visible;

            Visibility = Visibility.Visible;

            SyncDisplay(); //same as Filter_OptionChanged
        }

        //Called from the outside
        public void HidePopup()
        {
            // Emptying the list means a hidden overlay keeps no stale names until the next
            // ShowPopup refills it.
            ParticipantsList.Clear();
            Visibility = Visibility.Hidden;
        }

        private void ConfirmButton_Clicked(object sender, RoutedEventArgs e)
        {
            // Hides first, so the overlay is already closed when the command runs; the clicked
            // button is passed as the command parameter.
            HidePopup();

            ConfirmCommand?.Execute(sender);
        }

        private void SyncDisplay()
        {
            // Rebuilds from scratch, wrapping each string of the chosen array in a new
            // EventUnauthorisedParticipant, so switching types never mixes entries.
            ParticipantsList.Clear();

            if (m_CurrentParticipantType == ParticipantTypeEnum.Unregistered)
            {
                foreach (string user in m_UnregisteredUsers)
                    ParticipantsList.Add(new EventUnauthorisedParticipant(user));

                ParticipantTitle.Text = NoAccountTitle;
                ParticipantNote.Text = NoAccountNote;
            }
            else
            {
                foreach (string account in m_AccessDeniedAccounts)
                    ParticipantsList.Add(new EventUnauthorisedParticipant(account));
                ParticipantTitle.Text = NotInOrgTitle;
                ParticipantNote.Text = NotInOrgNote;
            }
        }

        private void Filter_OptionChanged(object sender, SelectionChangedEventArgs e)
        {
            switch (FilterCombobox.SelectedIndex)
            {
                case 0:
                    m_CurrentParticipantType = ParticipantTypeEnum.Unregistered;
                    break;
                case 1:
                    m_CurrentParticipantType = ParticipantTypeEnum.AccessDenied;
                    break;
                // Any other index, such as -1 when nothing is selected, falls back to
                // Unregistered.
                default:
                    m_CurrentParticipantType = ParticipantTypeEnum.Unregistered;
                    break;
            }

            SyncDisplay();
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
