/*
 * Represents a scheduled event as a serializable data record and as a WPF binding source.
 * Read-only properties work out status (live, past, client role) and Visibility values from the
 * dates, IsPublic, ShareID and the project lists on the shared Data.Instance, so their results
 * follow those lists as they change. The constructor creates commands that send UI actions to
 * EventsHandler, PagesManager or the private Run. Run checks and refreshes the access token,
 * builds a command line and starts the teaching app unless the lesson file is locked.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows;
using System.Windows.Input;
using ZenneNo.Localisation;
using ZenneNo.Logger;
using ZenneNo.Shared;
using ZenneNo.Utilities;
using Serilog;

namespace ZenneNo
{
    public class Event
    {
        public enum Role
        {
            Host,
            CoHost,
            Viewer
        }

        /// <summary>
        /// Comes from the constructor argument, or from LauncherLoggerFactory when that argument is
        /// null.
        /// </summary>
        private readonly ILogger m_Logger;

        public string ID { get; set; }
        public bool IsPublic { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri Thumbnail { get; set; }
        /// <summary>
        /// Kept out of serialization, so it has to be filled in again after an event is
        /// deserialized.
        /// </summary>
        [IgnoreDataMember] public byte[] ThumbnailBytes { get; set; }
        public DateTime StartDate { get; set; }

        /// <summary>
        /// Converted on each read. ToLocalTime treats an Unspecified kind as UTC.
        /// </summary>
        public DateTime StartDateLocal
        {
            get { return StartDate.ToLocalTime(); }
        }

        public DateTime EndDate { get; set; }

        public DateTime EndDateLocal
        {
            get { return EndDate.ToLocalTime(); }
        }

        public DateTime CreationDate { get; set; }
        public Uri EventLink { get; set; }
        public string ShareID { get; set; }
        public List<Tag> Tags { get; set; }
        public Participant Host { get; set; }
        public List<Participant> Viewers { get; set; }

        public int ViewerCount
        {
            get { return Viewers.Count; }
        }
        public bool InvitationPending { get; set; }

        /// <summary>
        /// The derived properties marked IgnoreDataMember are left out of serialization and only
        /// feed bindings.
        /// </summary>
        [IgnoreDataMember]
        public bool HasThumbnail
        {
            // Needs both the Uri and the loaded bytes, so a thumbnail whose bytes are not loaded
            // yet counts as none.
            get { return ThumbnailBytes != null && Thumbnail != null; }
        }

        [IgnoreDataMember]
        public bool IsLive
        {
            // Uses strict comparisons against UtcNow, so the event is not live at exactly
            // StartDate or exactly EndDate.
            get { return DateTime.UtcNow > StartDate && DateTime.UtcNow < EndDate; }
        }

        [IgnoreDataMember]
        public bool IsPast
        {
            // At exactly EndDate the event is neither live nor past.
            get { return DateTime.UtcNow > EndDate; }
        }
        
        [IgnoreDataMember]
        public Role ClientRole
        {
            get
            {
                // A case-insensitive match between the signed-in user name and the host's email
                // gives Host. Any other value, including another participant, gives Viewer, so
                // this never yields CoHost.
                return String.Compare(Data.Instance.UserName, Host.EmailAddress, true) != 0
                    ? Role.Viewer
                    : Role.Host;
            }
        }

        [IgnoreDataMember]
        public Visibility PublicVisibility
        {
            get { return IsPublic ? Visibility.Visible : Visibility.Collapsed; }
        }

        [IgnoreDataMember]
        public Visibility PrivateVisibility
        {
            get { return IsPublic ? Visibility.Collapsed : Visibility.Visible; }
        }

        [IgnoreDataMember]
        public Visibility LiveVisibility
        {
            get { return IsLive ? Visibility.Visible : Visibility.Collapsed; }
        }

        [IgnoreDataMember]
        public Visibility JoinButtonVisibility
        {
            get { 
                // Visible only when all three hold: the event is live, ShareID is not blank, and
                // Data reports a project for that ShareID.
                return 
                    !IsLive || 
                    string.IsNullOrWhiteSpace(ShareID) || 
                    !Data.Instance.ProjectOfShareIdExists(ShareID) ?
                    Visibility.Collapsed : Visibility.Visible; }
        }

        [IgnoreDataMember]
        public Visibility HasThumbnailVisibility
        {
            get { return HasThumbnail ? Visibility.Visible : Visibility.Collapsed; }
        }

        [IgnoreDataMember]
        public int HasThumbnailDescriptionHeight
        {
            // Layout height for the description: 125 with a thumbnail, 60 without.
            get { return HasThumbnail ? 125 : 60; }
        }

        [IgnoreDataMember]
        public Visibility ExpiredInvitationVisibility
        {
            get { return InvitationPending ? Visibility.Visible : Visibility.Collapsed; }
        }

        [IgnoreDataMember]
        public Visibility LessonInfoVisiblity
        {
            get
            {
                // Searches Data.Instance.Projects directly rather than calling
                // ProjectOfShareIdExists as JoinButtonVisibility does.
                return string.IsNullOrWhiteSpace(ShareID) || !Data.Instance.Projects.Any(x => x.Info.ShareID == ShareID) ?
                    Visibility.Collapsed : Visibility.Visible;
            }
        }

        [IgnoreDataMember]
        public Visibility CanEdit
        {
            get { return ClientRole == Role.Viewer ? Visibility.Collapsed : Visibility.Visible; }
        }

        [IgnoreDataMember]
        public Visibility CanShare
        {
            // Collapsed whatever the role or state, so the share button never shows even though
            // ShareCommand is wired.
            get { return Visibility.Collapsed; }
        }

        [IgnoreDataMember]
        public Visibility PredownloadVisibility
        {
            get { return CanDownload() ? Visibility.Visible : Visibility.Collapsed; }
        }

        [IgnoreDataMember]
        public Visibility DownloadingVisibility
        {
            get { return IsDownloading() ? Visibility.Visible : Visibility.Collapsed; }
        }

        #region Commands

        [IgnoreDataMember]
        public ICommand JoinEventCommand { get; set; }

        [IgnoreDataMember]
        public ICommand ShowInfoCommand { get; set; }

        [IgnoreDataMember]
        public ICommand ShareCommand { get; set; }

        [IgnoreDataMember]
        public ICommand EditCommand { get; set; }

        [IgnoreDataMember]
        public ICommand PredownloadContentCommand { get; set; }

        /// <summary>
        /// The logger parameter is optional so that a parameterless construction still gets a
        /// logger and working commands.
        /// </summary>
        public Event(ILogger logger = null)
        {
            m_Logger = logger ?? LauncherLoggerFactory.GetLogger<Event>();

            JoinEventCommand = new DelegateCommand(JoinEvent);
            ShowInfoCommand = new DelegateCommand(ShowInfo);
            ShareCommand = new DelegateCommand(Share);
            EditCommand = new DelegateCommand(Edit);
            PredownloadContentCommand = new DelegateCommand(PredownloadContent);
        }

        private void JoinEvent(object obj)
        {
            Run(obj);
        }

        private void ShowInfo(object obj)
        {
            EventsHandler.DisplayLessonInfoOverlay(this);
        }

        private void Share(object obj)
        {
            EventsHandler.ShareEvent(this);
        }

        private void Edit(object obj)
        {
            // Switches to the edit page first, then passes this event to EventsHandler.
            PagesManager.Instance.ChangePage(PageType.EventEdit);
            EventsHandler.EditEvent(this);
        }

        private void PredownloadContent(object obj)
        {
            // Checks again when the command runs, because the project may have been downloaded or
            // queued since the button was shown.
            if (!CanDownload())
                return;

            Data.Instance.DownloadProject(ShareID, null);

            // Asks for an event sync after the download request, so that bound visibilities such
            // as DownloadingVisibility can be read again.
            EventsHandler.EventSyncRequested();
        }

        #endregion Commands

        #region Private Methods

        /// <summary>
        /// True only when ShareID is set and the project is not downloaded, downloading or queued.
        /// For a queued project this is false while IsDownloading is true, and for a downloaded one
        /// both are false.
        /// </summary>
        private bool CanDownload()
        {
            return !string.IsNullOrWhiteSpace(ShareID) &&
                   !Data.Instance.Projects.Any(x => x.Info.ShareID == ShareID) &&
                   !Data.Instance.ProjectsDownloading.Any(x => x.Info.ShareID == ShareID) &&
                   !Data.Instance.ProjectsQueued.Any(x => x.Info.ShareID == ShareID);
        }

        private bool IsDownloading()
        {
            return !string.IsNullOrWhiteSpace(ShareID) &&
                   (Data.Instance.ProjectsDownloading.Any(x => x.Info.ShareID == ShareID) ||
                    Data.Instance.ProjectsQueued.Any(x => x.Info.ShareID == ShareID));
        }

        private bool IsProjectFileLocked()
        {
            var project = Data.Instance.Projects.FirstOrDefault(p => p.Info.ShareID == ShareID);
            return project.IsProjectFileLocked();
        }

        /// <summary>
        /// Async void, so the command invoker does not wait for it. Exceptions after the first
        /// await are not returned to the caller.
        /// </summary>
        private async void Run(object param)
        {
            // Stops without launching when the expiry check returns false. Otherwise the token is
            // refreshed before it is read below.
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return;

            await Auth0Handler.Instance.RefreshAccessToken(true);

            var exeFile = Data.Instance.FindTeachingAppExecutable();
            var parameter = "";
            // add jwt parameter if user is logged in
            if (Data.Instance.IsOnlineInstallation && !string.IsNullOrEmpty(Data.Instance.AccessToken))
            {
                // The trailing space separates this from the event id. With a token the result
                // looks like "/jwt <token> /eventid 42", and without one it is just "/eventid 42".
                parameter += $"/jwt {Data.Instance.AccessToken} ";
            }

            // always add event id
            parameter += $"/eventid {ID}";

            // The lock check comes after the arguments are built. If the lesson file is in use, a
            // translated popup is shown and the app is not started.
            if (IsProjectFileLocked())
            {
                m_Logger.Error($"Run - Trying Run Event {ID} - Lesson file is already in use/locked.");
                var str = LocalisationManager.Instance.Translate("Launcher_Event_LessonAlreadyOpen");
                Data.Instance.ShowPopup(str, null);
                return;
            }
            else
            {
                m_Logger.Information($"Run - Join Event {ID}");
                EdifyAppLauncher.Run(exeFile, parameter);
            }
        }

        #endregion Private Methods

    }
}
