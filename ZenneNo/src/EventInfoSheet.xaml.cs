/*
 * Drives a WPF form for creating and editing an event: title, description, public or private
 * status, lesson, date, start and end time, thumbnail image, tags and invitees. The form reacts to
 * page changes and to event and participant broadcasts from shared static sources. When an edit is
 * requested it loads that event's fields, and when the edit page closes it clears everything. The
 * date and time pickers are rebuilt by cascading setters (year updates months, month updates days,
 * day updates times), so past months, days and half-hour slots drop out. Create and save check
 * required fields and the access token, then send the event through EventsHandler and may upload a
 * thumbnail through AzureHandler. After that they either show a participants popup or return to
 * the events page, and a loading animation replaces both option sets while a request is pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Forms = System.Windows.Forms;
using Serilog;
using Azure;

using SyviZa.Events.Data;
using SyviZa.Lessons.Data;

using ZenneNo.Shared;

namespace ZenneNo
{
    public partial class EventInfoSheet : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Each command is assigned once in LinkCommands during construction. These are plain
        /// auto-properties that raise no PropertyChanged, so replacing one later does not update
        /// any binding that already read it.
        /// </summary>
        public ICommand OnBrowseImageCommand { get; set; }
        public ICommand OnAddTagsCommand { get; set; }
        public ICommand OnAddInviteeCommand { get; set; }
        public ICommand OnCreateEventCommand { get; set; }
        public ICommand OnConfirmChangesCommand { get; set; }
        public ICommand OnCancelCommand { get; set; }
        public ICommand OnDeleteCommand { get; set; }
        /// <summary>
        /// Passed to the participants popup after a create or save. It runs BackToEventsPage, the
        /// same action as cancel.
        /// </summary>
        public ICommand OnConfirmEventParticipantsPopup { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Set by YearChanged from CurrentYear % 4. UpdateDays reads it only when February is
        /// selected, to decide between a 29-day and a 28-day list.
        /// </summary>
        private bool m_IsLeapYearSelected = true;
        /// <summary>
        /// Master list of 1 to 31, filled once by PopulateDates. UpdateDays copies and trims the
        /// copy and never changes this list.
        /// </summary>
        private List<int> m_DaysList = new List<int>();
        /// <summary>
        /// Master list of 1 to 12, filled once by PopulateDates and copied by UpdateMonths.
        /// </summary>
        private List<int> m_MonthsList = new List<int>();
        /// <summary>
        /// Half-hour slots dated today, from 00:00 up to and including the next midnight, 49
        /// entries in all. Built once by PopulateTimes; every start and end list is derived from
        /// it.
        /// </summary>
        private List<DateTime> Times { get; set; }

        /// <summary>
        /// Taken from the licence policy in SetParticipantsValues, and 0 when any part of that path
        /// is null.
        /// </summary>
        private int m_MaxParticipants = 0;
        /// <summary>
        /// Null means the sheet is creating a new event, and non-null means it is editing this one.
        /// ShowCreationOptions and ShowEditionOptions derive from it.
        /// </summary>
        private Event m_CurrentEvent;
        private bool m_IsEventPublic;
        /// <summary>
        /// Remote URI of the thumbnail. It is copied from the event when editing or set from a
        /// successful upload, and cleared by ClearImageData. ConfirmChangesAsync writes it back
        /// into the event.
        /// </summary>
        private Uri m_Thumbnail;
        /// <summary>
        /// File chosen in the browse dialog. When it is non-empty, create and save upload it; it is
        /// cleared by ClearImageData.
        /// </summary>
        private string m_ThumbnailLocalPath;
        /// <summary>
        /// The start and end times carry today's date, because they are items of lists built from
        /// Times. Only their time of day is used.
        /// </summary>
        private DateTime m_CurrentStartTime;
        private DateTime m_CurrentEndTime;
        private EventLesson m_CurrentLesson;
        private bool m_IsOrganisationLesson;
        private bool m_IsEventInvalid;
        private bool m_IsFebruarySelected;
        private bool m_Is30DayMonthSelected;
        private int m_CurrentDay;
        private int m_CurrentMonth;
        private int m_CurrentYear;
        private AzureHandler m_AzureHandler;
        private ILogger m_Logger;
        private string m_ParticipantsAddedText;
        private LoadingAnimation m_LoadingAnimation;
        /// <summary>
        /// True between BeginAwaitingState and EndAwaitingState. All three Show properties read it.
        /// </summary>
        private bool m_AwaitingAPI;

        /// <summary>
        /// Setting the event also re-notifies the Show properties through SyncOptionUIProperties,
        /// because they are computed from CurrentEvent.
        /// </summary>
        public Event CurrentEvent 
        {
            get { return m_CurrentEvent; }
            set
            {
                m_CurrentEvent = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentEvent"));

                SyncOptionUIProperties();
            }
        }
        /// <summary>
        /// These are computed and have no setter. They notify only through SyncOptionUIProperties.
        /// </summary>
        public bool ShowCreationOptions => (CurrentEvent == null) && !m_AwaitingAPI;
        public bool ShowEditionOptions => (CurrentEvent != null) && !m_AwaitingAPI;
        public bool ShowLoadingAnimation => m_AwaitingAPI;

        public bool IsOrganisationLesson
        {
            get { return m_IsOrganisationLesson; }
            set
            {
                m_IsOrganisationLesson = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsOrganisationLesson"));
            }
        }
        /// <summary>
        /// Setting this to true scrolls the host scroll viewer to the top before bindings are
        /// notified. Setting it to false does not scroll.
        /// </summary>
        public bool IsEventInvalid
        {
            get { return m_IsEventInvalid; }
            set
            {
                m_IsEventInvalid = value;
                if (value)
                {
                    ScrollToTop();
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEventInvalid"));
            }
        }
        /// <summary>
        /// PopulateLessons runs before the notification, so the lesson list is refiltered for the
        /// new status. IsEventPrivate is notified too, because it is derived from this value.
        /// </summary>
        public bool IsEventPublic
        {
            get { return m_IsEventPublic; }
            set
            {
                m_IsEventPublic = value;
                PopulateLessons();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEventPublic"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsEventPrivate"));
            }
        }
        public bool IsEventPrivate => !IsEventPublic;
        public int MaxParticipants
        {
            get { return m_MaxParticipants; }
            set
            {
                m_MaxParticipants = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("MaxParticipants"));
            }
        }
        public ObservableCollection<Tag> EventTags
        {
            get { return m_TagsList; }
            set
            {
                m_TagsList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EventTags"));
            }
        }
        public ObservableCollection<Participant> Invitees
        {
            get { return m_InviteesList; }
            set
            {
                m_InviteesList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Invitees"));
            }
        }
        public ObservableCollection<EventLesson> Lessons
        {
            get { return m_LessonsList; }
            set
            {
                m_LessonsList = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Lessons"));
            }
        }
        /// <summary>
        /// EventLessonChanged runs before the notification, so IsOrganisationLesson already matches
        /// the new lesson.
        /// </summary>
        public EventLesson CurrentLesson
        {
            get { return m_CurrentLesson; }
            set
            {
                m_CurrentLesson = value;
                EventLessonChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentLesson"));
            }
        }
        /// <summary>
        /// StartTimeChanged may move the end combo's selection so that the end stays after the
        /// start.
        /// </summary>
        public DateTime CurrentStartTime
        {
            get { return m_CurrentStartTime; }
            set
            {
                m_CurrentStartTime = value;
                StartTimeChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentStartTime"));
            }
        }
        /// <summary>
        /// EndTimeChanged may move the start combo's selection so that the start stays before the
        /// end.
        /// </summary>
        public DateTime CurrentEndTime
        {
            get { return m_CurrentEndTime; }
            set
            {
                m_CurrentEndTime = value;
                EndTimeChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentEndTime"));
            }
        }
        /// <summary>
        /// UpdateDays replaces the whole collection instead of editing it, which is why the setter
        /// raises Days.
        /// </summary>
        public ObservableCollection<int> Days
        {
            get { return m_Days; }
            set
            {
                m_Days = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Days"));
            }
        }
        public ObservableCollection<int> Months
        {
            get { return m_Months; }
            set
            {
                m_Months = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Months"));
            }
        }
        /// <summary>
        /// DayChanged rebuilds the time lists, because which slots have passed depends on the
        /// chosen day.
        /// </summary>
        public int CurrentDay
        {
            get { return m_CurrentDay; }
            set
            {
                m_CurrentDay = value;
                DayChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentDay"));
            }
        }
        /// <summary>
        /// MonthChanged sets the month-length flags and rebuilds the day list.
        /// </summary>
        public int CurrentMonth
        {
            get { return m_CurrentMonth; }
            set
            {
                m_CurrentMonth = value;
                MonthChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentMonth"));
            }
        }
        /// <summary>
        /// YearChanged recomputes the leap flag and rebuilds the month list, which can cascade into
        /// days and times.
        /// </summary>
        public int CurrentYear
        {
            get { return m_CurrentYear; }
            set
            {
                m_CurrentYear = value;
                YearChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("CurrentYear"));
            }
        }
        /// <summary>
        /// UpdateTimes replaces this collection and EndTimes as a whole.
        /// </summary>
        public ObservableCollection<DateTime> StartTimes
        {
            get { return m_StartTimes; }
            set
            {
                m_StartTimes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("StartTimes"));
            }
        }
        public ObservableCollection<DateTime> EndTimes
        {
            get { return m_EndTimes; }
            set
            {
                m_EndTimes = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EndTimes"));
            }
        }
        /// <summary>
        /// The offset is taken for the current moment, and the zone name is chosen by whether today
        /// falls in daylight saving time. Example: a one-hour offset with the sign "+" gives
        /// "(UTC+01:00)" after the translated label.
        /// </summary>
        public string TimeZoneOffsetText
        {
            get
            {
                TimeZoneInfo timezone = TimeZoneInfo.Local;
                TimeSpan offset = TimeZoneInfo.Local.GetUtcOffset(DateTime.Now);
                string timezoneName = timezone.IsDaylightSavingTime(DateTime.Today) ? timezone.DaylightName : timezone.StandardName;
                string template = Localisation.LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_TimeZoneOffset");
                string sign = (offset >= TimeSpan.Zero) ? "+" : "";
                string formattedOffset = string.Format($"{template}: (UTC{sign}{offset.ToString("hh\\:mm")}) {timezoneName}.");

                return formattedOffset;
            }
        }
        public string ParticipantsAddedText
        {
            get { return m_ParticipantsAddedText; }
            set
            {
                m_ParticipantsAddedText = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ParticipantsAddedText"));
            }
        }
        private ObservableCollection<int> m_Days = new ObservableCollection<int>();
        private ObservableCollection<int> m_Months = new ObservableCollection<int>();
        /// <summary>
        /// Unlike Days and Months, this is a field, not a property. It reaches the year combo only
        /// because PopulateDates assigns it as ItemsSource.
        /// </summary>
        private ObservableCollection<int> Years = new ObservableCollection<int>();
        private ObservableCollection<Tag> m_TagsList = new ObservableCollection<Tag>();
        private ObservableCollection<Participant> m_InviteesList = new ObservableCollection<Participant>();
        private ObservableCollection<DateTime> m_StartTimes = new ObservableCollection<DateTime>();
        private ObservableCollection<DateTime> m_EndTimes = new ObservableCollection<DateTime>();
        private ObservableCollection<EventLesson> m_LessonsList = new ObservableCollection<EventLesson>();

        /// <summary>
        /// InitializeComponent must come first, because the later steps use named controls.
        /// PopulateTimes must run before PopulateDates: setting the date ends in DayChanged and
        /// UpdateTimes, which copy Times.
        /// </summary>
        public EventInfoSheet()
        {
            m_Logger = Logger.LauncherLoggerFactory.GetLogger<EventInfoSheet>();

            InitializeComponent();
            SetupUsersInSessionLimitUI();

            PopulateTimes();
            PopulateDates();
            LinkCommands();

            SetParticipantsValues();

            // These six handlers are the exact set removed in OnWindowClosed. Any handler added
            // here needs a matching removal there.
            PagesManager.Instance.OnChangePage += OnPageOpened;
            EventsHandler.OnEventInfoClicked += OnEditEvent;
            EventsHandler.OnTagRemoved += RemoveTag;
            EventsHandler.OnEventRequestInviteeAddition += OnInviteeAdditionRequested;
            Participant.OnRemoveParticipant += OnRemoveParticipant;
            Participant.OnConfirmRemoveParticipant += OnConfirmRemoveParticipant;

            m_AzureHandler = new AzureHandler();
            // The animation drives the LoadingAnimationImage element and is started and stopped by
            // the awaiting-state methods.
            m_LoadingAnimation = new LoadingAnimation(LoadingAnimationImage);

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }
        /// <summary>
        /// Removes each subscription made in the constructor, so that the long-lived sources stop
        /// calling into this sheet.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            PagesManager.Instance.OnChangePage -= OnPageOpened;
            EventsHandler.OnEventInfoClicked -= OnEditEvent;
            EventsHandler.OnTagRemoved -= RemoveTag;
            EventsHandler.OnEventRequestInviteeAddition -= OnInviteeAdditionRequested;
            Participant.OnRemoveParticipant -= OnRemoveParticipant;
            Participant.OnConfirmRemoveParticipant -= OnConfirmRemoveParticipant;
        }
        /// <summary>
        /// Only transitions involving the event edit page matter. If a change both opens and closes
        /// it, the open branch wins.
        /// </summary>
        private void OnPageOpened(PageType opened, PageType closed)
        {
            if (opened == PageType.EventEdit)
            {
                OnOpen();
            }
            else if (closed == PageType.EventEdit)
            {
                OnClose();
            }
        }
        /// <summary>
        /// CurrentEvent is set first because both later calls read it. The participant count comes
        /// from the event's ViewerCount, because Invitees is filled only at the end of
        /// PopulateFieldsWithEventInfo.
        /// </summary>
        private void OnEditEvent(Event eventToEdit)
        {
            CurrentEvent = eventToEdit;
            SetParticipantsValues(CurrentEvent);
            PopulateFieldsWithEventInfo();
        }
        /// <summary>
        /// OnDeleteCommand is handed to the confirmation popup, and that command runs
        /// DeleteEventAsync.
        /// </summary>
        private void DeleteEventButton_Clicked(object sender, RoutedEventArgs e)
        {
            Data.Instance.ShowPopupCustomConfirmation(
                Localisation.LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_DeleteEventConfirmation"),
                Localisation.LocalisationManager.Instance.Translate("General_Delete"),
                OnDeleteCommand);
        }
        /// <summary>
        /// If the token check fails, this returns without removing anything or changing page.
        /// Otherwise it removes the current event and returns to the events page.
        /// </summary>
        private async Task DeleteEventAsync(object obj)
        {
            if (await Utilities.Auth0Handler.Instance.CheckAccessTokenExpiry() == false)
            {
                return;
            }

            await EventsHandler.RemoveEventAsync(m_CurrentEvent);
            PagesManager.Instance.ChangePage(PageType.Events);
        }
        /// <summary>
        /// Comparing OriginalSource with the sender ignores Checked events that bubble up from the
        /// toggles' children. The field is set directly, so no IsEventPublic or IsEventPrivate
        /// change is raised, and only the lesson list is refiltered.
        /// </summary>
        private void EventStatus_Toggled(object sender, RoutedEventArgs e)
        {
            if (sender == PrivateToggle && e.OriginalSource == PrivateToggle)
            {
                m_IsEventPublic = false;
                PopulateLessons();
            }
            else if (sender == PublicToggle && e.OriginalSource == PublicToggle)
            {
                m_IsEventPublic = true;
                PopulateLessons();
            }
        }
        private void DeleteImageButton_Click(object sender, RoutedEventArgs e)
        {
            ClearImageData();
        }
        private void PreviewImageButton_Click(object sender, RoutedEventArgs e)
        {
        }
        private void LessonSelection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CurrentLesson = (EventLesson)LessonSelection.SelectedItem;
        }
        private void OnInviteeAdditionRequested(string emails)
        {
            if (string.IsNullOrWhiteSpace(emails))
            {
                Data.Instance.ShowPopup(Localisation.LocalisationManager.Instance.Translate("Launcher_Invalid_Email"));
                return;
            }

            List<string> invalidEmails = new List<string>();
            string popupText = Localisation.LocalisationManager.Instance.Translate("Launcher_Invalid_Emails") + " ";

            // Every space is removed, not only those around commas, and then the text is split on
            // commas. An empty entry from ",," goes through the validity check like any other.
            var splitEmails = emails.Replace(" ", "").Split(',');
            foreach (string email in splitEmails)
            {
                if (RegexHelper.IsValidEmail(email))
                {
                    // Duplicates are found by exact string comparison on EmailAddress. The user's
                    // own address is skipped without any popup.
                    if (!Invitees.Any(user => user.EmailAddress == email) && email != Data.Instance.PlatformUser.email)
                    {
                        var newInvitee = new Participant(email);
                        Invitees.Add(newInvitee);
                    }
                }
                else
                {
                    popupText += $"'{email}' ";
                    invalidEmails.Add(email);
                }
            }

            if (invalidEmails.Count > 0)
            {
                Data.Instance.ShowPopup(popupText);
            }

            SetParticipantsValues();
        }
        /// <summary>
        /// Only the path and the label are recorded here; the upload happens later, in create or
        /// save. A file larger than 500000 bytes shows an error and leaves any earlier choice in
        /// place.
        /// </summary>
        private void BrowseForImage(object obj)
        {
            const long maximumFileSize = 500000;

            Forms.OpenFileDialog openFileDialog = new Forms.OpenFileDialog();
            openFileDialog.Filter = "Image files (*.png;*.jpg;*.jpeg;*bmp)|*.png;*.jpg;*.jpeg;*bmp";
            openFileDialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            if (openFileDialog.ShowDialog() == Forms.DialogResult.OK)
            {
                FileInfo info = new FileInfo(openFileDialog.FileName);
                if (info.Length > maximumFileSize)
                {
                    Data.Instance.ShowPopup("Error: File size is over 500kb");
                    return;
                }

                m_ThumbnailLocalPath = openFileDialog.FileName;
                ImageFilenameLabel.Content = openFileDialog.SafeFileName;
                DeleteImageButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Example: "a, b,,a" becomes "a", "b", "" and "a". The empty entry and the second "a" are
        /// skipped, because matching on Text is exact. The text box is then cleared.
        /// </summary>
        private void AddTags(object obj)
        {
            string[] split = TagsTextBox.Text.Replace(" ", "").Split(',');

            foreach (string newTag in split)
            {
                if (!EventTags.Any(tag => tag.Text == newTag) && !string.IsNullOrWhiteSpace(newTag))
                {
                    Tag tag = new Tag(newTag);
                    EventTags.Add(tag);
                }
            }

            TagsTextBox.Text = string.Empty;
        }
        /// <summary>
        /// The counters are refreshed right after the overlay is requested. Invitees arrive later
        /// through OnInviteeAdditionRequested, which refreshes them again.
        /// </summary>
        private void DisplayAddInviteOverlay(object obj)
        {
            EventsHandler.DisplayInviteOverlay();
            SetParticipantsValues();
        }
        /// <summary>
        /// The flag is set before SyncOptionUIProperties, so the Show properties report the pending
        /// state. Cancel is disabled while the request runs.
        /// </summary>
        private void BeginAwaitingState()
        {
            m_AwaitingAPI = true;

            CancelButton.IsEnabled = false;
            SyncOptionUIProperties();
            m_LoadingAnimation.Start();
        }
        /// <summary>
        /// The flag is cleared before SyncOptionUIProperties, so both option sets are shown again
        /// according to CurrentEvent.
        /// </summary>
        private void EndAwaitingState()
        {
            m_LoadingAnimation.Stop();
            CancelButton.IsEnabled = true;
            m_AwaitingAPI = false;
            SyncOptionUIProperties();
        }
        private void SyncOptionUIProperties()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowCreationOptions"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowEditionOptions"));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ShowLoadingAnimation"));
        }
        /// <summary>
        /// EndAwaitingState also runs after the early returns in CreateEventAsync, for invalid
        /// fields and for a failed token check.
        /// </summary>
        private async void CreateEventCommand(object obj)
        {
            BeginAwaitingState();
            await CreateEventAsync();
            EndAwaitingState();
        }
        private async void ConfirmChangesCommand(object obj)
        {
            BeginAwaitingState();
            await ConfirmChangesAsync();
            EndAwaitingState();
        }

        /// <summary>
        /// Flow: check fields locally, check the token, build the event with a fresh GUID and send
        /// it. After that, upload any chosen thumbnail against the id the server returned and
        /// attach it with a second call. A thumbnail failure is only logged, and the event stays
        /// created.
        /// </summary>
        private async Task CreateEventAsync()
        {
            if (AreAnyFieldsInvalid() == false)
            {
                if (await Utilities.Auth0Handler.Instance.CheckAccessTokenExpiry() == false)
                {
                    return;
                }

                GetStartEndTimes(out DateTime start, out DateTime end);

                Event eventToAdd = new Event()
                {
                    ID = Guid.NewGuid().ToString(),
                    IsPublic = IsEventPublic,
                    Title = TitleTextBox.Text,
                    Description = DescriptionTextBox.Text,
                    StartDate = start,
                    EndDate = end,
                    ShareID = CurrentLesson != null ? CurrentLesson.ShareID : string.Empty,
                    Tags = EventTags.ToList(),
                    Host = new Participant(Data.Instance.UserName),
                    Viewers = Invitees.ToList()
                };

                EventResponse response = await EventsHandler.AddEventAsync(eventToAdd);

                // The server message replaces the error text, and setting IsEventInvalid scrolls
                // it into view at the top.
                if (response.Success == false)
                {
                    ErrorDescriptionText.Text = response.Message;
                    IsEventInvalid = true;
                    return;
                }

                var responseData = response.Data.Value;

                // The id from the server replaces the local GUID, so the thumbnail token and the
                // cache lookup in CopyFileToCacheAndRead use the server's id.
                eventToAdd.ID = responseData.EventId;

                if (!string.IsNullOrWhiteSpace(m_ThumbnailLocalPath))
                {
                    try
                    {
                        (bool captureSuccess, Uri thumbnailUri) = await CreateThumbnailTokenAndUpload(eventToAdd.ID);

                        if (captureSuccess)
                        {
                            await EventsHandler.UpdateEventThumbnailAsync(responseData.EventId, thumbnailUri);
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error($"{nameof(CreateEventAsync)} - Error during upload of thumbnail file : {e}");
                    }
                }

                // This either opens the popup, whose confirm returns to the events page, or goes
                // there directly.
                if (ShouldParticipantsPopupBeShown(responseData))
                {
                    Data.Instance.ShowEventParticipantsPopup(responseData.UnregisteredAccounts, responseData.AccessDeniedAccounts, OnConfirmEventParticipantsPopup);
                }
                else
                {
                    PagesManager.Instance.ChangePage(PageType.Events);
                }
            }
        }
        /// <summary>
        /// Unlike creation, the thumbnail is uploaded before the update. Its result is not checked:
        /// m_Thumbnail changes only when the upload succeeds and otherwise keeps its earlier value.
        /// That value is then written into the event, so one update call carries the thumbnail.
        /// </summary>
        private async Task ConfirmChangesAsync()
        {
            if (AreAnyFieldsInvalid() == false)
            {
                if (await Utilities.Auth0Handler.Instance.CheckAccessTokenExpiry() == false)
                {
                    return;
                }

                // Create thumbnail token and upload image if there is an available local image
                if (!string.IsNullOrWhiteSpace(m_ThumbnailLocalPath))
                {
                    await CreateThumbnailTokenAndUpload(CurrentEvent.ID);
                }

                GetStartEndTimes(out DateTime start, out DateTime end);

                if (CurrentEvent != null)
                {
                    CurrentEvent.IsPublic = IsEventPublic;
                    CurrentEvent.Title = TitleTextBox.Text;
                    CurrentEvent.Description = DescriptionTextBox.Text;
                    CurrentEvent.Thumbnail = m_Thumbnail;
                    CurrentEvent.StartDate = start;
                    CurrentEvent.EndDate = end;
                    CurrentEvent.ShareID = CurrentLesson != null ? CurrentLesson.ShareID : string.Empty;
                    CurrentEvent.Tags = EventTags.ToList();
                    CurrentEvent.Viewers = Invitees.ToList();
                }

                // The edited event object is sent as a whole. Its fields were overwritten from the
                // form above.
                EventResponse response = await EventsHandler.UpdateEventAsync(CurrentEvent);

                if (response.Success == false)
                {
                    ErrorDescriptionText.Text = response.Message;
                    IsEventInvalid = true;
                    return;
                }

                var responseData = response.Data.Value;

                if (ShouldParticipantsPopupBeShown(responseData))
                {
                    Data.Instance.ShowEventParticipantsPopup(responseData.UnregisteredAccounts, responseData.AccessDeniedAccounts, OnConfirmEventParticipantsPopup);
                }
                else
                {
                    PagesManager.Instance.ChangePage(PageType.Events);
                }
            }
        }

        /// <summary>
        /// Example: for "photo.png" a token is requested for "photo.png", and the file is uploaded
        /// as "thumbnails/photo-&lt;guid&gt;.png". This returns (false, null) when the token fails,
        /// the upload fails or anything throws, with the exception logged. On success it also sets
        /// m_Thumbnail.
        /// </summary>
        private async Task<(bool, Uri)> CreateThumbnailTokenAndUpload(string eventId)
        {
            try
            {
                string fileName = Path.GetFileName(m_ThumbnailLocalPath);
                string filenameWithoutExtension = Path.GetFileNameWithoutExtension(fileName);
                string extension = Path.GetExtension(fileName);

                var thumbnailTokenResponse = await EventsHandler.CreateThumbnailTokenAsync(eventId, fileName);
                if (thumbnailTokenResponse.Success)
                {
                    // The random GUID suffix gives each upload of the same file name a distinct
                    // blob name, and also a distinct cache file name.
                    string filenameInAzure = $"{filenameWithoutExtension}-{Guid.NewGuid()}{extension}";
                    var status = await m_AzureHandler.UploadFile(
                        thumbnailTokenResponse.Data.BaseUrl,
                        thumbnailTokenResponse.Data.SasToken,
                        "thumbnails/" + filenameInAzure,
                        m_ThumbnailLocalPath);

                    if (status.Success)
                    {
                        // A cache failure is logged, but the upload still counts as a success.
                        if (!CopyFileToCacheAndRead(filenameInAzure, eventId))
                        {
                            m_Logger.Error($"{nameof(CreateThumbnailTokenAndUpload)} - Error caching and reading thumbnail of event id: {eventId}");
                        }

                        m_Thumbnail = status.Uri;
                        return (true, status.Uri);
                    }
                }

                return (false, null);
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(CreateThumbnailTokenAndUpload)} - Error during upload of thumbnail file : {e}");
                return (false, null);
            }
        }
        /// <summary>
        /// The copy is named after the uploaded blob name, inside the thumbnail cache directory. If
        /// the cache directory is unavailable, this returns false before touching any file.
        /// Exceptions from the copy or the read propagate to the catch in
        /// CreateThumbnailTokenAndUpload.
        /// </summary>
        private bool CopyFileToCacheAndRead(string filenameInAzure, string eventId)
        {
            string cacheDir = EventsHandler.GetOrCreateThumbnailCacheDirectory(out bool success);
            if (!success)
            {
                return false;
            }

            string path = cacheDir + '/' + filenameInAzure;
            File.Copy(m_ThumbnailLocalPath, path);

            // Bytes are attached only when the event is already in EventsList. If it is not, the
            // file is still copied and true is returned.
            Event evt = EventsHandler.EventsList.FirstOrDefault(x => x.ID == eventId);
            if (evt != null)
            {
                var data = File.ReadAllBytes(path);
                evt.ThumbnailBytes = data;
            }

            return true;
        }
        private void BackToEventsPage(object obj)
        {
            PagesManager.Instance.ChangePage(PageType.Events);
        }
        /// <summary>
        /// This returns false only when both arrays are non-null and empty. A null array makes
        /// ?.Length == 0 false, so the popup is shown. Example: [] and [] gives false; null and []
        /// gives true.
        /// </summary>
        private bool ShouldParticipantsPopupBeShown(EventResponseData responseData)
        {
            return !(responseData.UnregisteredAccounts?.Length == 0 && responseData.AccessDeniedAccounts?.Length == 0);
        }
        private void RemoveTag(Tag tagToRemove)
        {
            EventTags.Remove(tagToRemove);
        }
        /// <summary>
        /// The parent is expected to be a ScrollContentPresenter, because it is used without a null
        /// check. The header is set to the create text; PopulateFieldsWithEventInfo sets the edit
        /// text when an event is loaded.
        /// </summary>
        private void OnOpen()
        {
            Visibility = Visibility.Visible;
            ScrollContentPresenter presenter = System.Windows.Media.VisualTreeHelper.GetParent(this) as ScrollContentPresenter;
            presenter.ScrollOwner.Visibility = Visibility.Visible;
            presenter.ScrollOwner.ScrollToTop();
            EventCreateEditHeader.SetBinding(TextBlock.TextProperty, Localisation.LocalisationManager.Instance.BindTranslation("Launcher_EventCreateEdit_CreateEventHeader"));

            ResetRequiredTextBoxes();
            SetCurrentDateToThisDate(DateTime.Today);

            InitLessons();
            // Not awaited, so lessons are added after OnOpen returns, and only the "None" entry
            // exists until then.
            _ = CacheLessonsAsync();

            SetParticipantsValues();
        }
        /// <summary>
        /// CurrentEvent is cleared first, so the next open starts in creation mode. ClearAllFields
        /// then empties the collections that PopulateFieldsWithEventInfo appends to.
        /// </summary>
        private void OnClose()
        {
            CurrentEvent = null;
            ClearAllFields();
            ScrollContentPresenter presenter = System.Windows.Media.VisualTreeHelper.GetParent(this) as ScrollContentPresenter;
            presenter.ScrollOwner.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// The order matters: each setter rebuilds the choices for the next one. The day is set
        /// last, so UpdateTimes sees the final year, month and day.
        /// </summary>
        private void SetCurrentDateToThisDate(DateTime date)
        {
            CurrentYear = date.Year;
            CurrentMonth = date.Month;
            CurrentDay = date.Day;
        }
        /// <summary>
        /// The stored dates are converted to local time. The start's date drives the pickers, and
        /// both times are moved onto today's date, because the time lists hold today-dated values
        /// that are matched by value.
        /// </summary>
        private void PopulateFieldsWithEventInfo()
        {
            EventCreateEditHeader.SetBinding(TextBlock.TextProperty, Localisation.LocalisationManager.Instance.BindTranslation("Launcher_EventCreateEdit_EditEventHeader"));

            // Through the setter this refilters the lessons, and PopulateLessons selects the
            // event's lesson when it is in the filtered list.
            IsEventPublic = m_CurrentEvent.IsPublic;
            TitleTextBox.Text = m_CurrentEvent.Title;
            DescriptionTextBox.Text = m_CurrentEvent.Description;

            m_Thumbnail = m_CurrentEvent.Thumbnail;

            if (m_Thumbnail != null)
            {
                ImageFilenameLabel.Content = Path.GetFileName(m_Thumbnail.LocalPath);
                DeleteImageButton.Visibility = Visibility.Visible;
            }

            DateTime start = m_CurrentEvent.StartDate.ToLocalTime();
            DateTime end = m_CurrentEvent.EndDate.ToLocalTime();
            SetCurrentDateToThisDate(start);

            DateTime today = DateTime.Today;
            // Passing the start keeps it selectable when it has already passed today. Example:
            // start 09:00 at 11:10 keeps slots from 09:00, where DateTime.Now would keep them only
            // from 11:00.
            UpdateTimes(today.Date + start.TimeOfDay);
            CurrentStartTime = today.Date + start.TimeOfDay;
            CurrentEndTime = today.Date + end.TimeOfDay;
            // Tags and viewers are appended, so the collections must have been emptied by
            // ClearAllFields on the previous close.
            m_CurrentEvent.Tags.ForEach(tag => EventTags.Add(tag));
            m_CurrentEvent.Viewers.ForEach(invitee => Invitees.Add(invitee));
        }
        /// <summary>
        /// Both the remote URI and the local path are cleared. A later save therefore writes a null
        /// thumbnail into the event and uploads nothing.
        /// </summary>
        private void ClearImageData()
        {
            ImageFilenameLabel.Content = string.Empty;
            DeleteImageButton.Visibility = Visibility.Collapsed;
            m_Thumbnail = null;
            m_ThumbnailLocalPath = string.Empty;
        }
        private void ClearAllFields()
        {
            // Input textbox fields
            IsEventInvalid = false;
            TitleTextBox.Text = string.Empty;
            DescriptionTextBox.Text = string.Empty;

            // Image fields
            ClearImageData();

            // Combobox fields
            // The date lists start at today, so the date is set by value as PopulateDates does
            DateTime today = DateTime.Today;
            SetCurrentDateToThisDate(today);
            // Index 0 selects the earliest slot remaining in each list.
            StartTimeSelection.SelectedIndex = 0;
            EndTimeSelection.SelectedIndex = 0;

            // Listbox fields
            Lessons.Clear();

            // Taglist fields  
            EventTags.Clear();
            TagsTextBox.Text = string.Empty;

            // Invitee
            Invitees.Clear();
        }
        /// <summary>
        /// Unlike OnOpen, this checks for a missing presenter and then does nothing.
        /// </summary>
        private void ScrollToTop()
        {
            ScrollContentPresenter presenter = System.Windows.Media.VisualTreeHelper.GetParent(this) as ScrollContentPresenter;
            if (presenter != null)
            {
                presenter.ScrollOwner.ScrollToTop();
            }
        }
        /// <summary>
        /// The "None" entry has an empty share id and is public, so the public filter keeps it and
        /// the lists are never empty. Choosing it gives the event an empty ShareID.
        /// </summary>
        private void InitLessons()
        {
            var noneLesson = new EventLesson(string.Empty, "None", true);
            Lessons.Add(noneLesson);
            CurrentLesson = noneLesson;
        }
        /// <summary>
        /// Local projects with a share scope other than None are added first, then server lessons
        /// not already present among local projects. If the token check fails, only "None" remains
        /// and the lessons are not refiltered.
        /// </summary>
        private async Task CacheLessonsAsync()
        {
            if (await Utilities.Auth0Handler.Instance.CheckAccessTokenExpiry() == false)
            {
                return;
            }

            var localProjects = Data.Instance.AllProjects;
            foreach (var project in localProjects)
            {
                var info = project.Info;
                if (info != null && info.ShareScope != Shared.LessonShareScope.None)
                {
                    Lessons.Add(new EventLesson(info.ShareID, info.Title, info.IsPublic));
                }
            }

            GetLessonsResponse response = await LessonsHandler.GetOwnLessonsAsync();
            if (response.Success)
            {
                foreach (var lesson in response.Data)
                {
                    var data = lesson.Value;

                    string lessonShareIdString = data.ShareId.ToString();
                    // The match is on the string form of the server's ShareId against the local
                    // ShareID.
                    if (localProjects.FirstOrDefault(x => x.Info?.ShareID == lessonShareIdString) == null)
                    {
                        Lessons.Add(new EventLesson(lessonShareIdString, data.Name, data.IsPublic));
                    }
                }
            }

            PopulateLessons();
        }
        /// <summary>
        /// A public event may use only public lessons, and a private event may use any. For a
        /// private event the source is Lessons itself (AsEnumerable returns it unchanged), so
        /// additions appear live. For a public event the source is a filtered query that the
        /// control does not watch, so this method must run again after Lessons changes.
        /// </summary>
        private void PopulateLessons()
        {
            var possibleLessons = Lessons.AsEnumerable();

            if (IsEventPublic)
            {
                possibleLessons = possibleLessons.Where(x => x.IsPublic);
            }

            LessonSelection.ItemsSource = possibleLessons;

            // event is in edit mode while this sheet is open
            if (m_CurrentEvent != null && !string.IsNullOrEmpty(m_CurrentEvent.ShareID))
            {
                var selected = possibleLessons.FirstOrDefault(x => x.ShareID == m_CurrentEvent.ShareID);
                if (selected == null)
                {
                    CurrentLesson = possibleLessons.First();
                    LessonSelection.SelectedItem = CurrentLesson;
                }
                else
                {
                    CurrentLesson = selected;
                    LessonSelection.SelectedItem = selected;
                }
            }
            // First time open (and no event is loaded)
            else if (CurrentLesson == null)
            {
                CurrentLesson = possibleLessons.First();
                LessonSelection.SelectedItem = CurrentLesson;
            }
            // Switching between public/private
            else if (!possibleLessons.Contains(CurrentLesson))
            {
                CurrentLesson = possibleLessons.First();
                LessonSelection.SelectedItem = CurrentLesson;
            }
        }
        /// <summary>
        /// 49 slots are built. The start list drops the last one and holds 48 entries, 00:00 to
        /// 23:30. The end list drops the first one and holds 48 entries, 00:30 to 24:00. The
        /// initial choice is 00:00 to 00:30.
        /// </summary>
        private void PopulateTimes()
        {
            // Times
            Times = new List<DateTime>();
            DateTime start = DateTime.Today;
            DateTime end = start.Add(new TimeSpan(24, 0, 0));

            DateTime current = start;
            TimeSpan increment = new TimeSpan(0, 30, 0);

            Times.Add(start);

            // The loop ends on exact equality, which 48 steps of 30 minutes reach after 24 hours.
            while (current != end)
            {
                current = current.Add(increment);
                Times.Add(current);
            }

            List<DateTime> workingStartTimeList = new List<DateTime>();
            List<DateTime> workingEndTimeList = new List<DateTime>();

            workingStartTimeList.AddRange(Times);
            workingEndTimeList.AddRange(Times);

            if (workingStartTimeList.Count > 0) workingStartTimeList.RemoveAt(workingStartTimeList.Count - 1); // remove next day's midnight from start choices
            if (workingEndTimeList.Count > 0) workingEndTimeList.RemoveAt(0); // remove 12:00am from end choices

            workingStartTimeList.ForEach(st => StartTimes.Add(st));
            workingEndTimeList.ForEach(et => EndTimes.Add(et));

            StartTimeSelection.SelectedIndex = 0;
            EndTimeSelection.SelectedIndex = 0;

            CurrentStartTime = workingStartTimeList[0];
            CurrentEndTime = workingEndTimeList[0];
        }
        /// <summary>
        /// Days run from 1 to 31, months from 1 to 12, and years from the current year through ten
        /// years ahead, eleven in all. Setting today's date at the end triggers the full cascade.
        /// </summary>
        private void PopulateDates()
        {
            const int halfStart = 1;
            const int halfEnd = 31;
            const int monthsStart = 1;
            const int monthsEnd = 12;
            int currentYear = DateTime.Today.Year;
            int yearsEnd = currentYear + 10;

            for (int i = halfStart; i <= halfEnd; i++)
            {
                m_DaysList.Add(i);
                Days.Add(i);
            }

            for (int i = monthsStart; i <= monthsEnd; i++)
            {
                m_MonthsList.Add(i);
                Months.Add(i);
            }

            for (int i = currentYear; i <= yearsEnd; i++)
            {
                Years.Add(i);
            }

            DateInputBox_Year.ItemsSource = Years;
            SetCurrentDateToThisDate(DateTime.Today);
        }
        /// <summary>
        /// Example: a 30-day month drops index 30 (day 31). February drops days 30 and 31 in a leap
        /// year, and 29 to 31 otherwise. The selection is then clamped to the new list. When it is
        /// still in range, CurrentDay is re-read from the item at the same index, which may now be
        /// a different day.
        /// </summary>
        private void UpdateDays()
        {
            if (CurrentMonth > 0)
            {
                List<int> workingList = new List<int>();
                workingList.AddRange(m_DaysList);

                if (m_Is30DayMonthSelected)
                {
                    workingList.RemoveAt(30); // remove 31 days
                }
                else if (m_IsFebruarySelected)
                {
                    if (m_IsLeapYearSelected)
                    {
                        workingList.RemoveRange(29, 2); // remove 30/31
                    }
                    else
                    {
                        workingList.RemoveRange(28, 3); // remove 29/30/31
                    }
                }

                // CurrentMonth is already above 0 here, so the else branch runs only when
                // CurrentYear is 0. Example: on the 15th of the current month and year, days 1 to
                // 14 are removed.
                if (CurrentYear != 0 && CurrentMonth != 0) // if date is set, remove any days in past
                {
                    DateTime today = DateTime.Today;

                    if (today.Month.Equals(CurrentMonth))
                    {
                        if (today.Year.Equals(CurrentYear))
                        {
                            workingList.RemoveRange(0, today.Day - 1);
                        }
                    }

                }
                else // if date is not set, remove any days in past
                {
                    workingList.RemoveRange(0, DateTime.Today.Day - 1);
                }

                var daysToAdd = new ObservableCollection<int>();
                workingList.ForEach(day => daysToAdd.Add(day));
                Days = daysToAdd;

                // The first two branches only move the combo's index. Only the last one assigns
                // CurrentDay, and so triggers DayChanged.
                if (DateInputBox_Day.SelectedIndex >= workingList.Count)
                {
                    DateInputBox_Day.SelectedIndex = workingList.Count - 1;
                }
                else if (DateInputBox_Day.SelectedIndex < 0)
                {
                    DateInputBox_Day.SelectedIndex = 0;
                }
                else
                {
                    CurrentDay = (int)DateInputBox_Day.SelectedItem;
                }
            }
        }
        /// <summary>
        /// Example: in the current year, during May, the list becomes 5 to 12. The last branch
        /// reassigns CurrentMonth from the item at the same index, which rebuilds the days.
        /// </summary>
        private void UpdateMonths()
        {
            if (CurrentYear > 0)
            {
                List<int> workingList = new List<int>();
                workingList.AddRange(m_MonthsList);

                DateTime today = DateTime.Today;
                if (today.Year.Equals(CurrentYear))
                {
                    workingList.RemoveRange(0, today.Month - 1);
                }

                var monthsToAdd = new ObservableCollection<int>();
                workingList.ForEach(month => monthsToAdd.Add(month));
                Months = monthsToAdd;

                if (DateInputBox_Month.SelectedIndex >= workingList.Count)
                {
                    DateInputBox_Month.SelectedIndex = workingList.Count - 1;
                }
                else if (DateInputBox_Month.SelectedIndex < 0)
                {
                    DateInputBox_Month.SelectedIndex = 0;
                }
                else
                {
                    CurrentMonth = (int)DateInputBox_Month.SelectedItem;
                }
            }
        }
        /// <summary>
        /// earliestStart is the earlier of the argument and now (CompareTo below 1 means not
        /// later). Only when the selected day is today are slots dropped. Then the last start and
        /// the first end are removed, as in PopulateTimes. Example: at 10:10 the starts run from
        /// 10:00 to 23:30 and the ends from 10:30 to 24:00.
        /// </summary>
        private void UpdateTimes(DateTime dateTimeToCompare)
        {
            DateTime earliestStart;
            DateTime workingDate = new DateTime(CurrentYear, CurrentMonth, CurrentDay);

            List<DateTime> startTimes = new List<DateTime>();
            List<DateTime> endTimes = new List<DateTime>();

            startTimes.AddRange(Times);
            endTimes.AddRange(Times);

            if (dateTimeToCompare.CompareTo(DateTime.Now) < 1) // compared time is not later than now
            {
                earliestStart = dateTimeToCompare;
            }
            else
            {
                earliestStart = DateTime.Now;
            }

            if (workingDate.Equals(DateTime.Today))
            {
                // Subtracting just under 30 minutes keeps the slot that contains earliestStart.
                // With 10:10 the threshold is 09:40:00.06, so 09:30 is removed and 10:00 stays.
                List<DateTime> toRemove = Times.Where(t => t.CompareTo(earliestStart - TimeSpan.FromMinutes(29.999)) < 0).ToList();

                toRemove.ForEach(t => startTimes.Remove(t)); // cant use removerange
                toRemove.ForEach(t => endTimes.Remove(t));
            }

            // Remove the last start choice and the first end choice
            if (startTimes.Count > 0) startTimes.RemoveAt(startTimes.Count - 1);
            if (endTimes.Count > 0) endTimes.RemoveAt(0);

            var updatedStartTimes = new ObservableCollection<DateTime>();
            var updatedEndTimes = new ObservableCollection<DateTime>();

            startTimes.ForEach(st => updatedStartTimes.Add(st));
            endTimes.ForEach(et => updatedEndTimes.Add(et));

            StartTimes = updatedStartTimes;
            EndTimes = updatedEndTimes;

            // As in UpdateDays, only the last branch reassigns CurrentStartTime, from the item at
            // the same index.
            if (StartTimeSelection.SelectedIndex >= StartTimes.Count)
            {
                StartTimeSelection.SelectedIndex = StartTimes.Count - 1;
            }
            else if (StartTimeSelection.SelectedIndex < 0)
            {
                StartTimeSelection.SelectedIndex = 0;
            }
            else
            {
                CurrentStartTime = (DateTime)StartTimeSelection.SelectedItem;
            }
        }
        private void DayChanged()
        {
            // Requires updated CurrentDay, CurrentMonth and CurrentYear
            UpdateTimes(DateTime.Now);
        }
        /// <summary>
        /// Both flags are reset first, so a month with 31 days leaves both false.
        /// </summary>
        private void MonthChanged()
        {
            m_IsFebruarySelected = false;
            m_Is30DayMonthSelected = false;

            switch (CurrentMonth)
            {
                case 2:
                    m_IsFebruarySelected = true;
                    break;
                case 4:
                case 6:
                case 9:
                case 11:
                    m_Is30DayMonthSelected = true;
                    break;
                default: // default is 31 days
                    break;
            }

            UpdateDays();
        }
        /// <summary>
        /// Leap years are decided by divisibility by 4 alone. Days are rebuilt only if UpdateMonths
        /// reaches its last branch and reassigns CurrentMonth.
        /// </summary>
        private void YearChanged()
        {
            m_IsLeapYearSelected = CurrentYear % 4 == 0;
            UpdateMonths();
        }
        /// <summary>
        /// The end list is shifted one slot later than the start list, so end index i is 30 minutes
        /// after start index i. Example: start index 5 (02:30) and end index 3 (02:00) give 3 &lt;=
        /// 4, so the end moves to index 5, which is 03:00.
        /// </summary>
        private void StartTimeChanged()
        {
            int startIndex = StartTimeSelection.Items.IndexOf(CurrentStartTime);
            int endIndex = EndTimeSelection.Items.IndexOf(CurrentEndTime);

            if (endIndex <= startIndex - 1)
            {
                EndTimeSelection.SelectedIndex = startIndex;
            }
        }
        /// <summary>
        /// If the start is at or after the end, the start moves to the end's index, which is 30
        /// minutes before the end.
        /// </summary>
        private void EndTimeChanged()
        {
            int startIndex = StartTimeSelection.Items.IndexOf(CurrentStartTime);
            int endIndex = EndTimeSelection.Items.IndexOf(CurrentEndTime);

            if (startIndex >= endIndex + 1)
            {
                StartTimeSelection.SelectedIndex = endIndex;
            }
        }
        /// <summary>
        /// Only the time of day of CurrentStartTime and CurrentEndTime counts, because their date
        /// part is always today's. The start is placed on the selected day, read as local time and
        /// converted to UTC. The end is that start plus the gap between the two times. Example:
        /// 9:00 to 10:30 gives a 1.5 hour event. An end at the next midnight has a time of day of
        /// zero, so a day is added to its gap: 23:00 to 24:00 gives 1 hour.
        /// </summary>
        private void GetStartEndTimes(out DateTime start, out DateTime end)
        {
            DateTime day = new DateTime(CurrentYear, CurrentMonth, CurrentDay);
            TimeSpan duration = CurrentEndTime.TimeOfDay - CurrentStartTime.TimeOfDay;
            if (duration < TimeSpan.Zero)
                duration += TimeSpan.FromDays(1);
            DateTime time = new DateTime(day.Year, day.Month, day.Day, CurrentStartTime.Hour, CurrentStartTime.Minute, CurrentStartTime.Second);

            start = time.ToUniversalTime();
            end = start + duration;
        }
        /// <summary>
        /// A lesson that is not public marks the event as an organisation lesson. No lesson, or the
        /// public "None" entry, clears the mark.
        /// </summary>
        private void EventLessonChanged()
        {
            if (CurrentLesson == null)
            {
                IsOrganisationLesson = false;
            }
            else
            {
                IsOrganisationLesson = !CurrentLesson.IsPublic;
            }
        }
        /// <summary>
        /// Clears the red state left by an earlier failed validation. It is called on every open.
        /// </summary>
        private void ResetRequiredTextBoxes()
        {
            TitleTextBox.IsFilledOut = true;
            DescriptionTextBox.IsFilledOut = true;

            var brush = TryFindResource("BlackBrush") as System.Windows.Media.Brush;
            TitleLabel.Foreground = brush;
            EnterTitleLabel.Foreground = brush;
            DescriptionLabel.Foreground = brush;
        }
        /// <summary>
        /// IsNullOrEmpty is used, so whitespace-only text counts as filled. The error text is
        /// replaced only when something is invalid, and IsEventInvalid is reset to false on
        /// success. The return value is that flag.
        /// </summary>
        private bool AreAnyFieldsInvalid()
        {
            var blackBrush = TryFindResource("BlackBrush") as System.Windows.Media.Brush;
            var redBrush = TryFindResource("RedBrush") as System.Windows.Media.Brush;

            TitleTextBox.IsFilledOut = !string.IsNullOrEmpty(TitleTextBox.Text);
            TitleLabel.Foreground = TitleTextBox.IsFilledOut ? blackBrush : redBrush;
            EnterTitleLabel.Foreground = TitleTextBox.IsFilledOut ? blackBrush : redBrush;
            bool titleInvalid = !TitleTextBox.IsFilledOut;

            DescriptionTextBox.IsFilledOut = !string.IsNullOrEmpty(DescriptionTextBox.Text);
            DescriptionLabel.Foreground = DescriptionTextBox.IsFilledOut ? blackBrush : redBrush;
            bool descriptionInvalid = !DescriptionTextBox.IsFilledOut;

            bool isDataInvalid = titleInvalid || descriptionInvalid;
            if (isDataInvalid)
            {
                ErrorDescriptionText.Text = Localisation.LocalisationManager.Instance.Translate("Launcher_EventCreateEdit_ErrorDescriptionText");
            }
            IsEventInvalid = isDataInvalid;

            return IsEventInvalid;
        }
        /// <summary>
        /// Cancel and the participants popup share BackToEventsPage. OnDeleteCommand is not put on
        /// any button; DeleteEventButton_Clicked hands it to the confirmation popup.
        /// </summary>
        private void LinkCommands()
        {
            OnBrowseImageCommand = new DelegateCommand(BrowseForImage);
            OnAddTagsCommand = new DelegateCommand(AddTags);
            OnAddInviteeCommand = new DelegateCommand(DisplayAddInviteOverlay);
            OnCreateEventCommand = new DelegateCommand(CreateEventCommand);
            OnConfirmChangesCommand = new DelegateCommand(ConfirmChangesCommand);
            OnCancelCommand = new DelegateCommand(BackToEventsPage);
            OnConfirmEventParticipantsPopup = new DelegateCommand(BackToEventsPage);
            OnDeleteCommand = new DelegateCommand(async x => await DeleteEventAsync(x));

            BrowseImageButton.Command = OnBrowseImageCommand;
            AddTagsButton.Command = OnAddTagsCommand;
            AddInviteeButton.Command = OnAddInviteeCommand;
            CreateEventButton.Command = OnCreateEventCommand;
            ConfirmChangesButton.Command = OnConfirmChangesCommand;
            CancelButton.Command = OnCancelCommand;
        }

        // Disables the ability to scroll through combobox options when your mouse is over it because its function is taken over by the scrollviewer. Causes issues with user expecting to change values.
        private void Handler_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // While the drop-down is closed, the wheel event is marked handled and a new
            // MouseWheel event is raised on the parent, so the enclosing scroll viewer scrolls
            // instead. While it is open, the event is left alone and the list scrolls.
            ComboBox comboBox = (ComboBox)sender;
            if (comboBox != null)
            {
                e.Handled = !comboBox.IsDropDownOpen;
                if (e.Handled)
                {
                    MouseWheelEventArgs eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                    eventArg.RoutedEvent = MouseWheelEvent;
                    eventArg.Source = sender;
                    (comboBox.Parent as UIElement).RaiseEvent(eventArg);
                }
            }
        }
        #region Participants UI
        /// <summary>
        /// With no limit, the three limit containers are hidden for good. SetParticipantsValues
        /// then returns early, so nothing makes them visible again.
        /// </summary>
        private void SetupUsersInSessionLimitUI()
        {
            if (EventsHandler.NoLimitLessonUpload)
            {
                MaxParticipantsContainer.Visibility = Visibility.Collapsed;
                ParticipantsAddedContainer.Visibility = Visibility.Collapsed;
                MaximumParticipantsMessageContainer.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// The count comes from Invitees unless an event is passed, in which case its ViewerCount
        /// is used. Example: a maximum of 5 with 5 invitees shows "5/5", shows the limit message
        /// and hides the add button. With no licence data the maximum is 0, so any count hides the
        /// add button.
        /// </summary>
        private void SetParticipantsValues(Event e = null)
        {
            if (EventsHandler.NoLimitLessonUpload)
            {
                return;
            }

            MaxParticipants = Data.Instance.LicenceInfo?.Policies?.Events?.MaxParticipants ?? 0;
            string participantsAdded = Localisation.LocalisationManager.Instance.Translate("Launcher_ParticipantsAdded");

            if (e == null)
            {
                ParticipantsAddedText = $"{participantsAdded} {Invitees.Count}/{MaxParticipants}";

                MaximumParticipantsMessageContainer.Visibility = Invitees.Count >= MaxParticipants ? Visibility.Visible : Visibility.Collapsed;
                AddInviteeButton.Visibility = Invitees.Count >= MaxParticipants ? Visibility.Collapsed : Visibility.Visible;

                EventsHandler.ParticipantsValuesUpdated(Invitees.Count, MaxParticipants);
            }
            else
            {
                ParticipantsAddedText = $"{participantsAdded} {e.ViewerCount}/{MaxParticipants}";

                MaximumParticipantsMessageContainer.Visibility = e.ViewerCount >= MaxParticipants ? Visibility.Visible : Visibility.Collapsed;
                AddInviteeButton.Visibility = e.ViewerCount >= MaxParticipants ? Visibility.Collapsed : Visibility.Visible;

                EventsHandler.ParticipantsValuesUpdated(e.ViewerCount, MaxParticipants);
            }
        }
        /// <summary>
        /// Raised through a static event on Participant. Removing a participant that is not in
        /// Invitees changes nothing but still refreshes the counters.
        /// </summary>
        private void OnRemoveParticipant(Participant p)
        {
            Invitees.Remove(p);
            SetParticipantsValues();
        }
        /// <summary>
        /// "$X" in the translated text is replaced by the quoted display name. With a limit, a line
        /// showing the current count (before removal), such as ": 3/5", is placed above the
        /// message. Confirming runs p.RemoveCommand.
        /// </summary>
        private void OnConfirmRemoveParticipant(Participant p)
        {
            string popupTitle = Localisation.LocalisationManager.Instance.Translate("Launcher_Session_RemoveParticipant");
            string popupMessage, popupRemovalText;

            if (EventsHandler.NoLimitLessonUpload)
            {
                popupMessage = Localisation.LocalisationManager.Instance.Translate("Launcher_Session_RemoveParticipantConfirmation");
                popupMessage = popupMessage.Replace("$X", $"'{p.DisplayName}'");

                popupRemovalText = Localisation.LocalisationManager.Instance.Translate("General_Remove");
                Data.Instance.ShowPopupCustomConfirmationAndTitle(popupTitle, popupMessage, popupRemovalText, p.RemoveCommand);
            }
            else
            {
                var participantsCountMessage = $"{Localisation.LocalisationManager.Instance.Translate("Launcher_Session_RemainingNumberOfParticipants")}" + $" : {Invitees.Count}/{MaxParticipants}";
                popupMessage = Localisation.LocalisationManager.Instance.Translate("Launcher_Session_RemoveParticipantConfirmation");
                popupMessage = popupMessage.Replace("$X", $"'{p.DisplayName}'");
                popupMessage = participantsCountMessage + "\n\n" + popupMessage;

                popupRemovalText = Localisation.LocalisationManager.Instance.Translate("General_Remove");
                Data.Instance.ShowPopupCustomConfirmationAndTitle(popupTitle, popupMessage, popupRemovalText, p.RemoveCommand);
            }
        }
        #endregion
    }
}
