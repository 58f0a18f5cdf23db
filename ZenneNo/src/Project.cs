/*
 * Acts as the view model for one lesson card in a WPF launcher. It reads a lesson archive from
 * disk into Info and summary counts, and exposes state flags whose setters raise change
 * notifications for every Visibility value derived from them. User actions are wrapped in
 * DelegateCommands. Upload runs as a chain of steps: metadata upload, copying the file to a temp
 * folder, stamping the share scope into the temp archive, blob upload, marking the remote lesson
 * uploaded, and copying the temp file back over the original. Download looks up the lesson,
 * fetches the file and its required environments, then moves the file into the sessions folder.
 * Each long step starts a background thread that hands its continuation back to the UI dispatcher;
 * Init must be called to subscribe to page, reset and favourite events.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using SyviZa.Lessons.Data;
using ZenneNo.Localisation;
using ZenneNo.Logger;
using ZenneNo.Shared;
using ZenneNo.Shared.Archive;
using ZenneNo.Utilities;
using Newtonsoft.Json;
using Serilog;

namespace ZenneNo
{
    public partial class Project : INotifyPropertyChanged, IMultiValueConverter, IComparable
    {
        #region Members
        /// <summary>
        /// Backing fields for the notifying flags below. m_IsLoaded is only consulted for projects
        /// that exist on disk, because the IsLoaded getter reports true for cloud-only ones.
        /// </summary>
        private bool m_IsLoaded, m_IsFavourite, m_IsSelected, m_IsUploading, m_IsDownloading, m_IsRemoving, m_IsDownloadError, m_IsDownloadQueued, m_IsUploadError, m_IsLocallyAvailable, m_IsLoading;
        /// <summary>
        /// Both panels are captured from SelectFunction's command parameter and reused by
        /// ResetSelection. If they were never captured, ResetSelection only logs an error.
        /// </summary>
        private StackPanel m_SelectedContainer, m_SelectContainer;
        /// <summary>
        /// Filled by GetAndSetLessonInfo with the key of the first zone group in the first stage
        /// that holds an environment volume, or an empty string when there is none.
        /// </summary>
        private string m_DefaultEnvironmentName;
        /// <summary>
        /// Upload progress is the handler's float truncated to int. Download progress packs two
        /// phases into one bar through the three-argument DownloadProgressHandler.
        /// </summary>
        private int m_UploadProgressValue, m_DownloadProgressValue;
        /// <summary>
        /// Share id of the lesson being downloaded. DownloadAsync stores it before any thread
        /// starts, because Download_GetLesson, Download_LessonFile and RetryDownload all read it to
        /// query the lesson and to name the file.
        /// </summary>
        private string m_DownloadSharedId;
        /// <summary>
        /// A single handler per project, created in the constructor. It serves upload, download and
        /// retry, and its CancelProcess is how those transfers are stopped.
        /// </summary>
        private AzureHandler m_AzureHandler;

        /// <summary>
        /// References to the three upload-chain threads, kept so StopUploadThreads can suspend
        /// whichever is still alive. UploadLessonFinishedAsync clears them only when an upload
        /// completes.
        /// </summary>
        private Thread m_UploadLessonMetadataThread;
        private Thread m_UploadLessonFileThread;
        private Thread m_UpdateLessonThread;

        private readonly ILogger m_Logger;
        #endregion Members

        #region Properties
        /// <summary>
        /// Most getters and commands dereference Info without a null check, so it must be assigned
        /// before the project is bound or parsed. GetAndSetLessonInfo writes into its fields rather
        /// than replacing it.
        /// </summary>
        public SessionInfo Info { get; set; }
        public string DefaultEnvironmentName => m_DefaultEnvironmentName;
        public BitmapImage Thumbnail { get; set; }
        public int NumAttachments { get; set; }
        public int NumScenes { get; set; }
        public string FileName { get; set; }
        /// <summary>
        /// Appends the lesson file extension to FileName. The result names the temp copy used
        /// during upload and restore.
        /// </summary>
        public string FileNameWithExtension => FileName + ".edify";
        public string FilePath { get; set; }
        public string TempFilePath { get; set; }
        public bool IsDownloadableProject { get; set; }
        /// <summary>
        /// True only for a file that is on disk but has not yet been parsed by ParseArchive.
        /// </summary>
        public bool IsNotLoaded => IsLocallyAvailable && !IsLoaded;

        public bool IsLoaded
        {
            // Cloud-only projects always count as loaded, so the flag only gates lessons that are
            // locally available.
            get => !IsLocallyAvailable || m_IsLoaded;
            set
            {
                // Every notifying setter compares before assigning, so writing the same value
                // raises no events. The extra names raised here are the derived Visibility
                // properties whose getters read this flag.
                if (m_IsLoaded != value)
                {
                    m_IsLoaded = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoaded)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUploadVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShareVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanSelectVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanFavouriteVisibility)));
                }
            }
        }
        public bool IsFavourite
        {
            get => m_IsFavourite;
            set
            {
                if (m_IsFavourite != value)
                {
                    m_IsFavourite = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFavourite)));
                }
            }
        }
        public bool IsSelected
        {
            get => m_IsSelected;
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }
        /// <summary>
        /// Proxies Info.IsPublic directly rather than keeping its own field, so archive loads and
        /// reverts that write Info change it without raising this property's notification.
        /// </summary>
        public bool IsPublic
        {
            get => Info.IsPublic;
            set
            {
                if (Info.IsPublic != value)
                {
                    Info.IsPublic = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsPublic)));
                }
            }
        }
        /// <summary>
        /// Besides its own name, this setter raises every derived value that reads IsUploading:
        /// LessonInfoVisiblity, UploadingProgressVisibility and LoadingVisibility. It also raises
        /// IsUploadError and IsLoading so their bindings re-read.
        /// </summary>
        public bool IsUploading
        {
            get => m_IsUploading;
            set
            {
                if (m_IsUploading != value)
                {
                    m_IsUploading = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUploading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUploadError)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadingProgressVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoadingVisibility)));
                }
            }
        }
        public bool IsRemoving
        {
            get => m_IsRemoving;
            set
            {
                if (m_IsRemoving != value)
                {
                    m_IsRemoving = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsRemoving)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RemovingProgressVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoadingVisibility)));
                }
            }
        }
        public bool IsDownloading
        {
            get => m_IsDownloading;
            set
            {
                if (m_IsDownloading != value)
                {
                    m_IsDownloading = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadingProgressVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloadError)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloadQueued)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadQueuedVisibility)));
                }
            }
        }
        /// <summary>
        /// The error flag also re-raises IsDownloading and IsDownloadQueued, so a card switching
        /// between progress, queued and error states refreshes all three at once.
        /// </summary>
        public bool IsDownloadError
        {
            get => m_IsDownloadError;
            set
            {
                if (m_IsDownloadError != value)
                {
                    m_IsDownloadError = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadingProgressVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloadError)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadErrorVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloadQueued)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadQueuedVisibility)));
                }
            }
        }
        public bool IsDownloadQueued
        {
            get => m_IsDownloadQueued;
            set
            {
                if (m_IsDownloadQueued != value)
                {
                    m_IsDownloadQueued = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloadQueued)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadQueuedVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                }
            }
        }
        public bool IsUploadError
        {
            get => m_IsUploadError;
            set
            {
                if (m_IsUploadError != value)
                {
                    m_IsUploadError = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUploadError)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUploading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadingProgressVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadErrorVisibility)));
                }
            }
        }
        /// <summary>
        /// Availability on disk feeds IsLoaded and IsNotLoaded, so every Can*Visibility that
        /// depends on them is raised here too.
        /// </summary>
        public bool IsLocallyAvailable
        {
            get => m_IsLocallyAvailable;
            set
            {
                if (m_IsLocallyAvailable != value)
                {
                    m_IsLocallyAvailable = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLocallyAvailable)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUploadVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShareVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanSelectVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanFavouriteVisibility)));
                }
            }
        }
        /// <summary>
        /// Set around archive writes by SetSessionInfo and UploadLessonFinishedAsync. Its
        /// notification list is the widest, because CanRun, LessonInfoVisiblity, LoadingVisibility
        /// and the upload and share buttons all check it.
        /// </summary>
        public bool IsLoading
        {
            get => m_IsLoading;
            set
            {
                if (m_IsLoading != value)
                {
                    m_IsLoading = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLoading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUploading)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUploadVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShareVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanSelectVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanFavouriteVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoadingVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RemovingProgressVisibility)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadingProgressVisibility)));
                }
            }
        }
        /// <summary>
        /// The translated labels are looked up on every read. No change notification is raised for
        /// them, so bindings refresh only when the whole item is rebound.
        /// </summary>
        public string CreatedTitle_Formatted => LocalisationManager.Instance.Translate("Launcher_EventLessonInfoOverlay_Created") + ": ";
        public string AttachmentsTitle_Formatted => LocalisationManager.Instance.Translate("Launcher_EventLessonInfoOverlay_Attachments") + ": ";
        public string ScenesTitle_Formatted => LocalisationManager.Instance.Translate("Teaching_Lectern_Scenes") + ": ";
        public string UploadingTitle_Formatted => LocalisationManager.Instance.Translate("Launcher_Lesson_Uploading") + "...";
        public string RemovingLesson_Formatted => LocalisationManager.Instance.Translate("Launcher_Lesson_Removing") + "...";
        public string DownloadingLesson_Formatted => LocalisationManager.Instance.Translate("General_Downloading") + "...";
        /// <summary>
        /// Unlisted lessons show the ready-to-share label and Organisation or Public lessons show
        /// the shared label. NotShared and any other scope yield an empty string.
        /// </summary>
        public string LessonTagTitle_Formatted
        {
            get
            {
                switch (Info.ShareScope)
                {
                    case LessonShareScope.Unlisted:
                        return LocalisationManager.Instance.Translate("Launcher_LessonTag_ReadyToShare");
                    case LessonShareScope.Organisation:
                    case LessonShareScope.Public:
                        return LocalisationManager.Instance.Translate("Launcher_MyLibrary_Shared");
                }

                return string.Empty;
            }
        }
        public string UploadLessonError_Formatted => LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorUploadingLesson");
        /// <summary>
        /// The null-coalescing fallback gives the binding an empty string when the key has no
        /// translation.
        /// </summary>
        public string DownloadErrorMessage => LocalisationManager.Instance.Translate("Launcher_Lesson_DownloadError") ?? "";
        public string DownloadQueuedMessage => LocalisationManager.Instance.Translate("Launcher_Lesson_DownloadQueued") ?? "";
        public string LoadingTitle_Formatted => LocalisationManager.Instance.Translate("Launcher_Loading") + "...";
        public int UploadProgressValue
        {
            get => m_UploadProgressValue;
            set
            {
                if (m_UploadProgressValue != value)
                {
                    m_UploadProgressValue = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadProgressValue)));
                }
            }
        }
        public int DownloadProgressValue
        {
            get => m_DownloadProgressValue;
            set
            {
                if (m_DownloadProgressValue != value)
                {
                    m_DownloadProgressValue = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadProgressValue)));
                }
            }
        }
        /// <summary>
        /// A new brush is built on each read: one colour for Unlisted, another for Organisation or
        /// Public. The result is null for NotShared, so no background is drawn.
        /// </summary>
        public SolidColorBrush TagBackgroundColor
        {
            get
            {
                switch (Info.ShareScope)
                {
                    case LessonShareScope.Unlisted:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#008BBF");
                    case LessonShareScope.Organisation:
                    case LessonShareScope.Public:
                        return (SolidColorBrush)new BrushConverter().ConvertFrom("#519137");
                }

                return null;
            }
        }

        /// <summary>
        /// Paired with TagBackgroundColor and LessonTagTitle_Formatted: 122 for the Unlisted label,
        /// 71 for the shared label, and 0 otherwise, so an unshared lesson's tag takes no width.
        /// </summary>
        public int TagBackgroundWidth
        {
            get
            {
                switch (Info.ShareScope)
                {
                    case LessonShareScope.Unlisted:
                        return 122;
                    case LessonShareScope.Organisation:
                    case LessonShareScope.Public:
                        return 71;
                }

                return 0;
            }
        }

        /// <summary>
        /// CreationDate is stored by GetAndSetLessonInfo as a DateTime string. Here it is parsed
        /// again through the helper, shifted to local time and printed with the current culture's
        /// default format.
        /// </summary>
        public string LocalCreationDateString
        {
            get
            {
                DateTime date = DateTimeHelper.TryParseDateTime(Info.CreationDate);
                date = date.ToLocalTime();
                return date.ToString();
            }
        }

        /// <summary>
        /// Visible only for a parsed, local lesson while the MyLibrary page is current. The setter
        /// ignores the assigned value and only raises the notification, so assigning anything makes
        /// bindings re-run this getter.
        /// </summary>
        public Visibility CanSelectVisibility
        {
            get => IsNotLoaded || !IsLocallyAvailable || PagesManager.Instance.CurrentPage != PageType.MyLibrary ? Visibility.Hidden : Visibility.Visible;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanSelectVisibility)));
        }
        public Visibility CanFavouriteVisibility
        {
            // Cloud-only and unparsed lessons cannot be favourited. Unlike selection, this does
            // not depend on the current page.
            get => IsNotLoaded || !IsLocallyAvailable ? Visibility.Hidden : Visibility.Visible;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanFavouriteVisibility)));
        }
        /// <summary>
        /// Computed once per read with no notification of its own; it is refreshed only when the
        /// item is rebound.
        /// </summary>
        public Visibility DownloadFromCloudVisibility => !IsLocallyAvailable ? Visibility.Visible : Visibility.Collapsed;
        public Visibility CanUploadVisibility
        {
            // Upload is offered only to the signed-in owner of a parsed, never-shared lesson that
            // is not busy writing its archive. Collapsed, rather than Hidden, lets the share
            // button take the same space.
            get => IsLoaded && Info.OwnerID == Data.Instance.PlatformUser.id && Info.ShareScope == LessonShareScope.NotShared && !IsLoading ?
                Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanUploadVisibility)));
        }
        public Visibility CanShareVisibility
        {
            // Sharing is offered for lessons already in any shared scope, provided the lesson is
            // not in the shared processing list. AddToProcessingList and RemoveFromProcessingList
            // raise this property's notification for that reason.
            get => IsLoaded && Info.OwnerID == Data.Instance.PlatformUser.id && Info.ShareScope != LessonShareScope.NotShared && !BeingProcessed() && !IsLoading ? 
                Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShareVisibility)));
        }
        public Visibility UploadingProgressVisibility
        {
            get => IsUploading ? Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadingProgressVisibility)));
        }
        public Visibility RemovingProgressVisibility
        {
            get => IsRemoving ? Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(RemovingProgressVisibility)));
        }
        public Visibility LessonInfoVisiblity
        {
            // The info block shows only when no transfer, removal, queue, error or archive write
            // is active; any one of those seven flags replaces it with its own indicator.
            get => !IsUploading && !IsRemoving && !IsDownloading && !IsDownloadError && !IsDownloadQueued && !IsUploadError && !IsLoading ? 
                Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LessonInfoVisiblity)));
        }
        public Visibility UploadedTagVisiblity
        {
            // Any scope other than NotShared shows the tag, including Unlisted.
            get => Info.ShareScope == LessonShareScope.NotShared ? Visibility.Collapsed : Visibility.Visible;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadedTagVisiblity)));
        }
        public Visibility DownloadingProgressVisibility
        {
            get => IsDownloading ? Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadingProgressVisibility)));
        }
        public Visibility DownloadErrorVisibility
        {
            get => IsDownloadError ? Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadErrorVisibility)));
        }
        public Visibility DownloadQueuedVisibility
        {
            get => IsDownloadQueued ? Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadQueuedVisibility)));
        }
        public Visibility UploadErrorVisibility
        {
            get => IsUploadError ? Visibility.Visible : Visibility.Collapsed;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UploadErrorVisibility)));
        }
        public Visibility LoadingVisibility
        {
            // Shown only for archive writes on their own. When an upload, removal or download is
            // also running, that activity's progress indicator is shown instead.
            get => !IsLoading || IsRemoving || IsUploading || IsDownloading ? Visibility.Collapsed : Visibility.Visible;
            set => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LoadingVisibility)));
        }
        public ICommand RunCommand { get; set; }
        public ICommand RunAfterClickCommand { get; set; }
        public ICommand RemoveLocalCommand { get; set; }
        public ICommand FavouriteCommand { get; set; }
        public ICommand SelectCommand { get; set; }
        public ICommand UploadConfirmationCommand { get; set; }
        /// <summary>
        /// Private because it is reached only through the confirmation popup, which
        /// UploadConfirmationAsync hands this command to.
        /// </summary>
        private ICommand UploadCommand { get; set; }
        public ICommand DownloadCommand { get; set; }
        public ICommand EditCommand { get; set; }
        public ICommand ShareCommand { get; set; }
        public ICommand CancelUploadCommand { get; set; }
        public ICommand CancelDownloadCommand { get; set; }
        public ICommand CancelDownloadQueuedCommand { get; set; }
        public ICommand RemoveCloudCommand { get; set; }
        public ICommand RemoveCloudConfirmationCommand { get; set; }
        public ICommand RetryDownloadCommand { get; set; }
        public ICommand RetryUploadCommand { get; set; }
        public ICommand DownloadFromCloudCommand { get; set; }

        #endregion // Properties

        #region Events/Delegates
        /// <summary>
        /// Starting with an empty delegate means the event is never null even with no subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
        #endregion // Events/Delegates

        #region Initialization
        /// <summary>
        /// Wires each command to its handler. RunCommand and RemoveLocalCommand are the only ones
        /// given a can-execute predicate; the rest are always enabled as far as the command goes.
        /// </summary>
        public Project()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<Project>();

            RunCommand = new DelegateCommand(Run, CanRun);
            RunAfterClickCommand = new DelegateCommand(RunAfterClick, null);
            RemoveLocalCommand = new DelegateCommand(DeleteLocally, CanDeleteLocal);
            FavouriteCommand = new DelegateCommand(Favourite, null);
            SelectCommand = new DelegateCommand(SelectFunction, null);
            UploadCommand = new DelegateCommand(Upload, null);
            EditCommand = new DelegateCommand(Edit, null);
            ShareCommand = new DelegateCommand(Share, null);
            CancelUploadCommand = new DelegateCommand(CancelUpload, null);
            CancelDownloadCommand = new DelegateCommand(CancelDownload, null);
            CancelDownloadQueuedCommand = new DelegateCommand(CancelDownloadQueued, null);
            RemoveCloudCommand = new DelegateCommand(RemoveFromCloudAsync, null);
            RetryDownloadCommand = new DelegateCommand(RetryDownload, null);
            UploadConfirmationCommand = new DelegateCommand(UploadConfirmationAsync, null);
            RemoveCloudConfirmationCommand = new DelegateCommand(RemoveFromCloudConfirmation, null);
            RetryUploadCommand = new DelegateCommand(RetryUpload, null);
            DownloadFromCloudCommand = new DelegateCommand(DownloadFromCloud, null);

            // The handler is built with a null argument. All upload and download calls pass their
            // own base URL and token, while RetryDownloadFile relies on the handler's state from
            // the previous download.
            m_AzureHandler = new AzureHandler(null);
        }

        /// <summary>
        /// Removes the handlers that Init added. LessonsHandler's events are accessed through the
        /// type, so they are static.
        /// </summary>
        ~Project()
        {
            PagesManager.Instance.OnChangePage -= OnPageOpened;
            LessonsHandler.OnResetProject -= ResetSelection;
            LessonsHandler.OnFavouriteFetched -= CheckFavourite;
        }
        /// <summary>
        /// Must be called once per project after construction. Calling it twice subscribes each
        /// handler twice and doubles every reaction.
        /// </summary>
        public void Init()
        {
            PagesManager.Instance.OnChangePage += OnPageOpened;
            LessonsHandler.OnResetProject += ResetSelection;
            LessonsHandler.OnFavouriteFetched += CheckFavourite;
        }
        #endregion // Init

        #region Implementation of IMultiValueConverter
        /// <summary>
        /// While an upload, download or removal is running, this reports success without opening
        /// the archive, since those steps may be writing or moving the file. Otherwise it loads the
        /// archive, fills Info, closes the archive on every exit path, marks the project loaded and
        /// refreshes the favourite flag.
        /// </summary>
        public async Task<bool> ParseArchive()
        {
            if (IsUploading || IsDownloading || IsRemoving)
                return true;
            SessionArchive archive = new SessionArchive(FilePath);
            if (!await archive.LoadAsync())
            {
                archive.Close();
                return false;
            }

            if (!await GetAndSetLessonInfo(archive))
            {
                archive.Close();
                return false;
            }

            archive.Close();

            IsLoaded = true;
            CheckFavourite();

            return true;
        }

        /// <summary>
        /// Returns a copy of the bound values array. A MultiBinding can then pass several elements
        /// as one command parameter; SelectFunction expects the two panels this way.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            return values.Clone();
        }
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter is only used one way; converting back throws.
            throw new NotImplementedException();
        }

        #endregion // Implementation of IMultiValueConverter

        #region Implementation of IComparable
        /// <summary>
        /// Sorts by title using string comparison under the current culture. A null argument or
        /// this project's own null Info compares as equal, and obj must be a Project or the cast
        /// throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null || Info == null)
                return 0;

            return Info.Title.CompareTo(((Project)obj).Info.Title);
        }
        #endregion // Implementation of IComparable

        #region Implementation
        /// <summary>
        /// If the token check fails, nothing is flagged or registered. Otherwise the project is
        /// marked downloading and registered in the processing list before Download_GetLesson
        /// starts the thread chain.
        /// </summary>
        public async Task DownloadAsync(string shareId)
        {
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return;
            IsDownloading = true;
            m_DownloadSharedId = shareId;
            AddToProcessingList();
            Download_GetLesson();
        }
        /// <summary>
        /// Opening the file for writing and closing it at once probes for another process holding
        /// it. Any exception, including a missing file or denied access, is reported as locked.
        /// </summary>
        public bool IsProjectFileLocked()
        {
            try
            {
                File.OpenWrite(FilePath).Close();
                return false;
            }
            catch (Exception)
            {
                return true;
            }
        }
        /// <summary>
        /// Walks the zone dictionary in enumeration order and returns the key of the first group
        /// containing an environment volume. Null entries inside a group are skipped, and a null
        /// dictionary or no match gives an empty string.
        /// </summary>
        private string GetDefaultEnvironmentName(Dictionary<string, List<SessionSerializableObject>> zoneInfo)
        {
            if (zoneInfo != null)
            {
                foreach (KeyValuePair<string, List<SessionSerializableObject>> pair in zoneInfo)
                {
                    foreach (SessionSerializableObject sessionSerializableObject in pair.Value)
                    {
                        if (sessionSerializableObject?.FileType == FileTypes.EnvironmentVolume)
                        {
                            return pair.Key;
                        }
                    }
                }
            }

            return "";
        }

        /// <summary>
        /// LessonsHandler raises this for one project at a time, so other projects and unselected
        /// ones return at once. The panels are swapped back to their unselected state before the
        /// flag is cleared.
        /// </summary>
        private void ResetSelection(Project project)
        {
            if (project != this)
                return;
            
            if (!IsSelected)
                return;

            if (m_SelectContainer != null && m_SelectedContainer != null)
            {
                m_SelectContainer.Visibility = Visibility.Visible;
                m_SelectedContainer.Visibility = Visibility.Hidden;
                IsSelected = false;
            }
            else
            {
                m_Logger.Error("ResetSelection - Select buttons aren't assigned properly");
            }
        }

        /// <summary>
        /// Builds the command line as an optional "/jwt &lt;token&gt; " prefix followed by the
        /// quoted file name. For example, an online install with token abc and file Maths gives
        /// /jwt abc "Maths". The token is refreshed before it is read, and the lock check runs last
        /// so a lesson already open in the teaching app shows a popup instead of launching again.
        /// </summary>
        private async void Run(object param)
        {
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return;

            string launchCommand = "";

            await Auth0Handler.Instance.RefreshAccessToken(true);

            string teachingAppFilepath = Data.Instance.FindTeachingAppExecutable();

            string jwt = Data.Instance.AccessToken;

            if (Data.Instance.IsOnlineInstallation && !string.IsNullOrEmpty(Data.Instance.AccessToken))
                launchCommand += "/jwt " + jwt + " ";
            launchCommand += "\"" + FileName + "\"";

            if (IsProjectFileLocked())
            {
                m_Logger.Error("Run - Trying Run Lesson " + Info.ID + " - Lesson file is already in use/locked.");
                string message = LocalisationManager.Instance.Translate("Launcher_Lesson_LessonAlreadyOpen");
                Data.Instance.ShowPopup(message, null);

                return;
            }
            m_Logger.Information("Run - Run Lesson " + Info.ID);

            EdifyAppLauncher.Run(teachingAppFilepath, launchCommand);
        }

        /// <summary>
        /// Refuses to run without licence info, during any transfer, removal, queue, error or
        /// archive write, and for unparsed or cloud-only lessons. Otherwise the licence's active
        /// flag decides.
        /// </summary>
        private bool CanRun(object param)
        {
            if (Data.Instance.LicenceInfo == null ||
                IsUploading || IsRemoving || IsDownloading || IsDownloadError || IsDownloadQueued || IsUploadError || 
                !IsLocallyAvailable || !IsLoaded || IsLoading)
                return false;
            return Data.Instance.LicenceInfo.IsActive;
        }

        /// <summary>
        /// This command has no predicate of its own, so it asks RunCommand's predicate before
        /// executing it. The click is then ignored when running is not allowed.
        /// </summary>
        private void RunAfterClick(object param)
        {
            if (RunCommand != null && RunCommand.CanExecute(param))
                RunCommand.Execute(param);
        }

        /// <summary>
        /// Deletes only the local file; any remote copy stays. Outside MyLibrary, Data is asked to
        /// check the deleted path so other lists can react.
        /// </summary>
        private void DeleteLocally(object param)
        {
            File.Delete(FilePath);
            if (PagesManager.Instance.CurrentPage != PageType.MyLibrary)
            {
                Data.Instance.CheckProjectDeleted(FilePath);
            }
        }

        private bool CanDeleteLocal(object param)
        {
            return true;
        }

        /// <summary>
        /// The parameter comes from Convert: element 0 is the panel shown when unselected and
        /// element 1 the panel shown when selected. The panels are swapped and LessonsHandler is
        /// told before IsSelected flips, so the handler sees the old value during its call.
        /// </summary>
        private void SelectFunction(object param)
        {
            var pair = (object[])param;
            m_SelectContainer = pair[0] as StackPanel;
            m_SelectedContainer = pair[1] as StackPanel;

            if (IsSelected)
            {
                m_SelectContainer.Visibility = Visibility.Visible;
                m_SelectedContainer.Visibility = Visibility.Hidden;

                LessonsHandler.UnselectProject(this);
            }
            else
            {
                m_SelectedContainer.Visibility = Visibility.Visible;
                m_SelectContainer.Visibility = Visibility.Hidden;

                LessonsHandler.SelectProject(this);
            }

            IsSelected = !IsSelected;
        }

        /// <summary>
        /// Truncates the handler's float, so 42.9 shows as 42.
        /// </summary>
        private void UploadProgressHandler(float progress)
        {
            UploadProgressValue = (int)progress;
        }

        /// <summary>
        /// Runs the allowance check first, and a refusal shows its own popup. When uploads are
        /// limited, the confirmation text gets a used/max line, for example 3/10 for three uploaded
        /// lessons under a limit of ten. Confirming executes the private UploadCommand.
        /// </summary>
        private async void UploadConfirmationAsync(object param)
        {
            if (!await CanUploadLesson())
            {
                return;
            }

            string message = LocalisationManager.Instance.Translate("Launcher_Lesson_UploadLessonConfirmation") ?? "";

            if (!LessonsHandler.NoLimitLessonUpload)
            {
                string format = LocalisationManager.Instance.Translate("Launcher_LessonsCloudUploadRemaining");
                string numOfRemainingLessonsUpload = string.Format("{0}/{1}", LessonsHandler.NumOfUploadedLessons, Data.Instance.LicenceInfo.Policies.Lessons.MaxLessonUploadCount);
                message += "\n\n" + format + " " + numOfRemainingLessonsUpload;
            }

            Data.Instance.ShowPopupCustomConfirmation(message, LocalisationManager.Instance.Translate("Launcher_Lesson_Upload"), UploadCommand, null);
        }
        /// <summary>
        /// A failure to build the API lesson sets only the error flag; nothing is registered as
        /// processing and no thread starts.
        /// </summary>
        private void Upload(object param)
        {
            var (lesson, success) = ConstructUploadLesson();
            if (!success)
            {
                // Failed to construct a valid APILesson
                IsUploadError = true;
            }
            else
            {
                Upload_UploadLessonMetadata(lesson);
            }
        }

        /// <summary>
        /// Progress, error and uploading flags are reset and the project is registered as
        /// processing on the UI thread before the worker starts. CanShareVisibility and the upload
        /// allowance therefore count it straight away.
        /// </summary>
        private void Upload_UploadLessonMetadata(SyviZa.Lessons.Data.Lesson lessonToUpload)
        {
            m_Logger.Information("Upload_UploadLessonMetadata - Uploading Lesson " + Info.ID + " ...");

            UploadProgressHandler(0);
            IsUploadError = false;
            IsUploading = true;
            AddToProcessingList();

            m_Logger.Information("Upload_UploadLessonMetadata - Uploading lesson metadata");
            // The thread body is an async lambda, so the dedicated thread runs only up to its
            // first await. The continuation resumes elsewhere, and Dispatcher.Invoke carries the
            // result back to the UI thread for the next step.
            m_UploadLessonMetadataThread = new Thread(async args =>
            {
                try
                {
                    // Parse params back to Project
                    var project = (Project)args;
                    Thread.CurrentThread.IsBackground = true;

                    UploadLessonResponse response = await LessonsHandler.UploadLesson(lessonToUpload);
                    // Runs on the UI thread so the flag changes and the next step's setup happen
                    // where the bindings live.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        if (!response.Success)
                        {
                            // The lesson's share fields are cleared in memory only. ErrorUploading
                            // then cancels the upload and shows the error state.
                            RevertProjectSessionInfo();

                            project.ErrorUploading();
                            return;
                        }

                        project.Upload_UploadLessonFile(response);
                    }));
                }
                catch (ThreadAbortException te)
                {
                    m_Logger.Warning($"{nameof(Upload_UploadLessonMetadata)} - Aborted {te}");
                }
                catch (Exception e)
                {
                    m_Logger.Error($"{nameof(Upload_UploadLessonMetadata)} - Error in thread {e}");
                }
            });
            m_UploadLessonMetadataThread.Start(this);
        }
        /// <summary>
        /// The order is: copy to temp, stamp the temp archive with the upload scope, upload the
        /// temp file, restamp it as Unlisted, then mark the remote lesson uploaded. Every failure
        /// after the metadata step reverts Info, deletes the remote lesson by share id and ends in
        /// ErrorUploading. The original file is untouched until UploadLessonFinishedAsync copies
        /// the temp file back.
        /// </summary>
        private void Upload_UploadLessonFile(UploadLessonResponse response)
        {
            m_Logger.Information("Upload_UploadLessonFile - Uploading lesson file...");

            m_UploadLessonFileThread = new Thread(async args =>
            {
                try
                {
                    // Parse params back to Project
                    var project = (Project)args;
                    Thread.CurrentThread.IsBackground = true;
                    // Data is a nullable value. If it is absent, reading Value throws, and the
                    // outer catch handles that like any other failure.
                    var responseLesson = response.Data.Value;
                    string shareId = responseLesson.ShareId.ToString();
                    await project.PrepareTempFileForUploadAsync();

                    // Code to upload files to Blob
                    Application.Current.Dispatcher.Invoke(new Action(async () =>
                    {
                        // Shared cleanup for every failure inside the dispatcher callback, since
                        // each one must also remove the remote lesson the metadata step created.
                        async Task ErrorUpload(string lessonShareId)
                        {
                            RevertProjectSessionInfo();
                            await LessonsHandler.DeleteRemoteLesson(lessonShareId);
                            project.ErrorUploading();
                        }

                        // Users in an organisation upload with Organisation scope and others with
                        // Public. That scope is written into the temp archive before it is sent.
                        LessonShareScope uploadShareScope = Data.Instance.PlatformUser.HasOrganisation ? LessonShareScope.Organisation : LessonShareScope.Public;
                        bool success = await SetSessionInfoForUpload(shareId, uploadShareScope);
                        if (!success)
                        {
                            await ErrorUpload(shareId);
                            return;
                        }
                        try
                        {
                            // The blob name is the share id plus the extension, so the stored file
                            // no longer carries the local file name.
                            AzureResponse azureResponse = await m_AzureHandler.UploadFile(responseLesson.Token.BaseUrl, responseLesson.Token.SasToken, $"{shareId}.edify", project.TempFilePath, UploadProgressHandler);
                            if (!azureResponse.Success)
                            {
                                await ErrorUpload(shareId);
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            m_Logger.Error($"{nameof(Upload_UploadLessonFile)} - Error during uploading lesson file with shareId {shareId} : {e}");
                            await ErrorUpload(shareId);
                            return;
                        }

                        // After the blob upload the temp archive is restamped as Unlisted. This is
                        // the copy later written over the original, so locally the lesson ends up
                        // Unlisted while the uploaded file carries the earlier scope.
                        success = await SetSessionInfoForUpload(shareId, LessonShareScope.Unlisted);
                        if (!success)
                        {
                            await ErrorUpload(shareId);
                            return;
                        }

                        // The next step reads TempFilePath for the content length, so the temp
                        // file must still exist here.
                        project.Upload_UpdateLessonUploadedState(shareId);

                    }));

                }
                catch (ThreadAbortException te)
                {
                    m_Logger.Warning($"{nameof(Upload_UploadLessonFile)} - Aborted {te}");
                }
                catch (Exception e)
                {
                    m_Logger.Error($"{nameof(Upload_UploadLessonFile)} - Error in thread {e}");
                    // The metadata step has created the remote lesson, so this is undone as the
                    // upload's other failures are.
                    Application.Current.Dispatcher.Invoke(new Action(async () =>
                    {
                        // The catch may run after the dispatcher callback has already started, so
                        // cleanup is queued back to the UI thread. The share id is read with a
                        // null guard because Data may be the missing value.
                        RevertProjectSessionInfo();
                        await LessonsHandler.DeleteRemoteLesson(response.Data?.ShareId.ToString());
                        ErrorUploading();
                    }));
                }
            });
            m_UploadLessonFileThread.Start(this);
        }
        /// <summary>
        /// Path.Combine with one argument returns it unchanged; the folder is the system temp path
        /// plus a fixed subfolder, created on first use. The temp file is named after the lesson's
        /// file name, and File.Create truncates any earlier copy of that name.
        /// </summary>
        private async Task PrepareTempFileForUploadAsync()
        {
            // create temp file for uploading
            string tempPath = Path.Combine(Path.GetTempPath()) + "/Edify";
            if (!Directory.Exists(tempPath))
            {
                Directory.CreateDirectory(tempPath);
            }

            TempFilePath = Path.Combine(tempPath, FileNameWithExtension);
            // File.Open with only a FileMode opens read/write with no sharing. This throws if the
            // teaching app has the lesson open, and the worker thread's catch then logs the
            // exception and shows the upload error.
            using (FileStream SourceStream = File.Open(FilePath, FileMode.Open))
            {
                using (FileStream DestinationStream = File.Create(TempFilePath))
                {
                    await SourceStream.CopyToAsync(DestinationStream);
                }
            }
        }
        /// <summary>
        /// Recomputes the same temp path Prepare used, so the copy back works from that name alone.
        /// File.Create truncates the original before the stamped temp content is written over it.
        /// </summary>
        private async Task OverwriteOriginalFile()
        {
            string tempPath = Path.Combine(Path.GetTempPath()) + "/Edify";
            TempFilePath = Path.Combine(tempPath, FileNameWithExtension);
            using (FileStream SourceStream = File.Open(TempFilePath, FileMode.Open))
            {
                using (FileStream DestinationStream = File.Create(FilePath))
                {
                    await SourceStream.CopyToAsync(DestinationStream);
                }
            }
        }

        /// <summary>
        /// Tells the server the upload is complete, using the temp file's current size as the
        /// content length. A failed update reverts, deletes the remote lesson and shows the error,
        /// like the earlier steps.
        /// </summary>
        private void Upload_UpdateLessonUploadedState(string shareId)
        {
            m_Logger.Information("Upload_UpdateLessonUploadedState - Update lesson 'Uploaded' state of shareId " + shareId);

            m_UpdateLessonThread = new Thread(args =>
            {
                try
                {
                    // Parse params back to Project
                    var project = (Project)args;
                    Thread.CurrentThread.IsBackground = true;

                    // The lambda passed here is async, so Invoke returns at its first await and
                    // this thread finishes before the update completes.
                    Application.Current.Dispatcher.Invoke(new Action(async () =>
                    {
                        FileInfo fileInfo = new FileInfo(project.TempFilePath);
                        UpdateLesson updateLesson = new UpdateLesson
                        {
                            Uploaded = true,
                            ContentLength = fileInfo.Length
                        };
                        GenericLessonResponse response = await LessonsHandler.UpdateLesson(shareId, updateLesson);
                        if (!response.Success)
                        {
                            RevertProjectSessionInfo();
                            await LessonsHandler.DeleteRemoteLesson(shareId);
                            project.ErrorUploading();

                            return;
                        }

                        // Not awaited; UploadLessonFinishedAsync performs its own state changes
                        // and logging on the UI thread.
                        project.UploadLessonFinishedAsync(shareId);
                    }));
                }
                catch (ThreadAbortException te)
                {
                    m_Logger.Warning($"{nameof(Upload_UpdateLessonUploadedState)} - Aborted {te}");
                }
                catch (Exception e)
                {
                    m_Logger.Error($"{nameof(Upload_UpdateLessonUploadedState)} - Error in thread {e}");
                }
            });
            m_UpdateLessonThread.Start(this);
        }

        /// <summary>
        /// If the upload was cancelled meanwhile, IsUploading is already false and the original
        /// file is left alone. Otherwise the loading indicator covers the copy back, the share
        /// fields become the new id with Unlisted scope, progress resets, the thread references are
        /// dropped and the project leaves the processing list.
        /// </summary>
        private async Task UploadLessonFinishedAsync(string shareId)
        {
            if (!IsUploading)
                return;

            IsUploading = false;
            IsLoading = true;

            await OverwriteOriginalFile();

            Info.ShareID = shareId;
            Info.ShareScope = LessonShareScope.Unlisted;

            IsLoading = false;

            UploadProgressHandler(0);
            m_UploadLessonMetadataThread = null;
            m_UploadLessonFileThread = null;
            m_UpdateLessonThread = null;

            RemoveFromProcessingList();

            m_Logger.Information("UploadLessonFinishedAsync - Lesson upload process has finished of shareId " + shareId);

            Data.Instance.SyncProjectsVisibility();
        }
        /// <summary>
        /// Reverts only the in-memory Info. The temp archive keeps whatever was stamped into it,
        /// and the original file was never changed during upload.
        /// </summary>
        private void RevertProjectSessionInfo()
        {
            Info.ShareID = string.Empty;
            Info.ShareScope = LessonShareScope.NotShared;
            Info.IsPublic = false;
        }
        /// <summary>
        /// Looks up the lesson by the stored share id. On failure ShowDownloadError cancels
        /// transfers and reports the project as done without success; on success the response is
        /// handed to the file step.
        /// </summary>
        private void Download_GetLesson()
        {
            Thread queryLesson = new Thread(async args =>
            {
                Project project = (Project)args;
                Thread.CurrentThread.IsBackground = true;

                GetLessonResponse response = await LessonsHandler.GetLesson(project.m_DownloadSharedId);
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (!response.Success)
                    {
                        project.ShowDownloadError();
                        return;
                    }

                    project.Download_LessonFile(response);
                }));
            });
            queryLesson.Start(this);
        }
        /// <summary>
        /// Sets FilePath to the sessions folder plus share id and extension, and uses the same name
        /// under the system temp path as a staging file. The blob phase fills the bar from 0 to 50
        /// and the environment phase from 50 to 100. For example, blob progress 60 shows 30, and
        /// environment progress 60 shows 80.
        /// </summary>
        private void Download_LessonFile(GetLessonResponse getLessonResponse)
        {
            Thread downloadLessonFile = new Thread(args =>
            {
                Project project = (Project)args;
                Thread.CurrentThread.IsBackground = true;

                string filenameWithExtension = project.m_DownloadSharedId + ".edify";
                project.FilePath = Data.SessionsFolderPath + "/" + filenameWithExtension;
                string tempFilePath = Path.GetTempPath() + "/" + filenameWithExtension;

                Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    ResponseLesson lesson = getLessonResponse.Data.Value;

                    try
                    {
                        // The handler's progress callback runs the two-phase mapping with start 0,
                        // so a complete file download reaches 50.
                        AzureResponse response = await project.m_AzureHandler.DownloadFile(lesson.Token.BaseUrl, lesson.Token.SasToken, filenameWithExtension, x =>
                        {
                            DownloadProgressHandler(x, 0, 2);
                        });
                        if (!response.Success)
                        {
                            project.ShowDownloadError();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error($"{nameof(Download_LessonFile)} - Error during downloading lesson file of shareId {project.m_DownloadSharedId} : {e}");
                        project.ShowDownloadError();
                        return;
                    }

                    try
                    {
                        // Environment requirements are read from the staging file, so the lesson
                        // file must already be at tempFilePath. Failed and Cancelled are reported
                        // differently: only Failed marks the download as errored.
                        EnvironmentData.ReturnTypes environmentResponse = await Data.Instance.EnvironmentData.DownloadRequiredEnvironments(tempFilePath, x =>
                        {
                            DownloadProgressHandler(x, 50, 2);
                        });

                        if (environmentResponse == EnvironmentData.ReturnTypes.Failed)
                        {
                            project.ShowDownloadError();
                            return;
                        }

                        if (environmentResponse == EnvironmentData.ReturnTypes.Cancelled)
                        {
                            project.ShowCancelled();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error($"{nameof(Download_LessonFile)} - Error during downloading environment {tempFilePath} : {e}");
                        project.ShowDownloadError();
                        return;
                    }

                    // The bar is forced to 100 just before the move and reset to 0 afterwards, so
                    // a finished card holds no leftover value.
                    project.DownloadProgressHandler(100);
                    // File.Move throws IOException when a file already exists at FilePath.
                    File.Move(tempFilePath, project.FilePath);
                    project.IsDownloading = false;
                    project.DownloadProgressHandler(0);
                    project.RemoveFromProcessingList();

                    // Passing true reports success to Data, which also receives false from cancel
                    // and error paths.
                    Data.Instance.MarkProjectProcessDone(project, true);
                }));
            });
            downloadLessonFile.Start(this);
        }
        /// <summary>
        /// Writes the new scope into the local archive first and then updates the server. If the
        /// server refuses, the archive is written back with Info.ShareScope, which still holds the
        /// old scope because Info changes only after both steps succeed.
        /// </summary>
        public async Task UpdateLessonShareSettingsAsync(LessonShareScope shareScope)
        {
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return;

            AddToProcessingList();

            string shareId = Info.ShareID;

            m_Logger.Information($"{nameof(UpdateLessonShareSettingsAsync)} - Update lesson share settings of shareId {shareId} to {shareScope}");
            // The thread only hops back to the dispatcher; all of the work, including archive
            // writes and server calls, runs on the UI thread.
            Thread syncThread = new Thread(args =>
            {
                // Parse params back to Project
                var project = (Project)args;
                // Setting as background mean  that thread will automaticly close when Main thread is closed
                Thread.CurrentThread.IsBackground = true;

                Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    bool success = await SetSessionInfo(shareId, shareScope);
                    if (!success)
                    {
                        RemoveFromProcessingList();
                        Data.Instance.ShowPopup(LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorUpdatingLesson"), null);
                        return;
                    }

                    // Only public visibility reaches the server here, so Organisation and Unlisted
                    // both send false and differ only in the local archive.
                    UpdateLesson updateLesson = new UpdateLesson { IsPublic = shareScope == LessonShareScope.Public };

                    GenericLessonResponse response = await LessonsHandler.UpdateLesson(shareId, updateLesson);

                    if (!response.Success)
                    {
                        await SetSessionInfo(shareId, project.Info.ShareScope);
                        RemoveFromProcessingList();
                        Data.Instance.ShowPopup(LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorUpdatingLesson") ?? "", null);
                        return;
                    }

                    project.Info.ShareScope = shareScope;
                    project.IsPublic = shareScope == LessonShareScope.Public;
   
                    RemoveFromProcessingList();
                    Data.Instance.SyncProjectsVisibility();

                }));
            });
            syncThread.Start(this);
        }
        /// <summary>
        /// Sets the bar directly: 100 at the end of a download and 0 on reset or error.
        /// </summary>
        private void DownloadProgressHandler(float progress)
        {
            DownloadProgressValue = (int)progress;
        }
        /// <summary>
        /// Casts before dividing, so fractional progress is dropped before the integer division.
        /// For example, progress 99.7 with start 50 and divisor 2 gives 50 + 99 / 2 = 99.
        /// </summary>
        private void DownloadProgressHandler(float progress, int startValue, int progressDivisor)
        {
            DownloadProgressValue = startValue + (int)progress / progressDivisor;
        }

        /// <summary>
        /// The project is taken out of the downloadable list first, then Data starts or queues the
        /// download using this project's share id.
        /// </summary>
        private void DownloadFromCloud(object param)
        {
            Data.Instance.RemoveProjectAsDownloadable(this);
            Data.Instance.DownloadProject(Info.ShareID, this);
        }

        /// <summary>
        /// Retrying rebuilds the API lesson and runs the whole upload chain again, including a new
        /// metadata upload and a new share id.
        /// </summary>
        private void RetryUpload(object param)
        {
            Upload(param);
        }

        /// <summary>
        /// Clears the error, marks the project downloading and registers it before the worker
        /// starts. The retry reuses the handler's earlier download state; on 401 or 403 it cancels
        /// and restarts the full DownloadAsync path, which looks up the lesson and gets new access
        /// details.
        /// </summary>
        private void RetryDownload(object param)
        {
            IsDownloadError = false;
            IsDownloading = true;
            AddToProcessingList();

            Thread downloadLessonFile = new Thread(args =>
            {
                Project project = (Project)args;
                Thread.CurrentThread.IsBackground = true;

                // Uses the share id and the FilePath from the earlier attempt, so RetryDownload
                // only makes sense after Download_LessonFile has run.
                string filenameWithExtension = m_DownloadSharedId + ".edify";
                string tempFilePath = Path.GetTempPath() + "/" + filenameWithExtension;

                Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    AzureResponse response = await m_AzureHandler.RetryDownloadFile(filenameWithExtension, Data.SessionsFolderPath, x => DownloadProgressHandler(x, 0, 2));
                    if (!response.Success)
                    {
                        if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized || 
                            response.StatusCode == System.Net.HttpStatusCode.Forbidden)
                        {
                            m_AzureHandler.CancelProcess();
                            IsDownloading = false;
                            project.RemoveFromProcessingList();

                            // Not awaited; DownloadAsync sets its own flags and registration again
                            // after the token check.
                            DownloadAsync(m_DownloadSharedId);
                            return;
                        }

                        project.ShowDownloadError();
                        return;
                    }

                    try
                    {
                        EnvironmentData.ReturnTypes environmentResponse = await Data.Instance.EnvironmentData.DownloadRequiredEnvironments(tempFilePath, x => DownloadProgressHandler(x, 50, 2));
                        if (environmentResponse == EnvironmentData.ReturnTypes.Failed)
                        {
                            project.ShowDownloadError();
                            return;
                        }
                        
                        if (environmentResponse == EnvironmentData.ReturnTypes.Cancelled)
                        {
                            project.ShowCancelled();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        m_Logger.Error($"{nameof(RetryDownload)} - Error during downloading environment {tempFilePath} : {e}");
                        project.ShowDownloadError();
                        return;
                    }
                    project.DownloadProgressHandler(100);
                    File.Move(tempFilePath, project.FilePath);
                    project.IsDownloading = false;
                    project.DownloadProgressHandler(0);
                    project.RemoveFromProcessingList();

                    Data.Instance.MarkProjectProcessDone(project, true);
                }));
            });
            downloadLessonFile.Start(this);
        }
        /// <summary>
        /// Edits the temp copy only. It reads the session data JSON, sets share id, scope and
        /// IsPublic (true only for Public), and writes it back. The archive is closed on every
        /// exit, and a load failure, empty JSON or any exception returns false.
        /// </summary>
        private async Task<bool> SetSessionInfoForUpload(string shareId, LessonShareScope shareScope)
        {
            var archive = new SessionArchive(TempFilePath);
            try
            {
                if (!await archive.LoadAsync())
                {
                    archive.Close();
                    return false;
                }

                string infoJsonString = Data.LoadJsonFromArchive(archive, SessionArchive.SessionData_Path);
                if (infoJsonString == string.Empty)
                {
                    archive.Close();
                    return false;
                }

                SessionData sessionData = JsonConvert.DeserializeObject<SessionData>(infoJsonString);
                sessionData.SessionInfo.ShareID = shareId;
                sessionData.SessionInfo.ShareScope = shareScope;
                sessionData.SessionInfo.IsPublic = shareScope == LessonShareScope.Public;
                string json = JsonConvert.SerializeObject(sessionData);
                await archive.AddJson(json, SessionArchive.SessionData_Path);

                archive.Close();

                return true;
            }
            catch (Exception e)
            {
                archive.Close();
                m_Logger.Error($"{nameof(SetSessionInfoForUpload)} - Error setting session info for upload of shareId {shareId}, scope {shareScope} : {e}");
                return false;
            }
        }
        /// <summary>
        /// The same edit as SetSessionInfoForUpload, applied to the original file. IsLoading stays
        /// true for the whole write and is cleared on every exit path, which hides the upload and
        /// share buttons meanwhile.
        /// </summary>
        private async Task<bool> SetSessionInfo(string shareId, LessonShareScope shareScope)
        {
            var archive = new SessionArchive(FilePath);
            IsLoading = true;

            try
            {
                if (!await archive.LoadAsync())
                {
                    archive.Close();
                    IsLoading = false;
                    return false;
                }

                string infoJsonString = Data.LoadJsonFromArchive(archive, SessionArchive.SessionData_Path);
                if (infoJsonString == string.Empty)
                {
                    archive.Close();
                    IsLoading = false;
                    return false;
                }

                SessionData sessionData = JsonConvert.DeserializeObject<SessionData>(infoJsonString);
                sessionData.SessionInfo.ShareID = shareId;
                sessionData.SessionInfo.ShareScope = shareScope;
                sessionData.SessionInfo.IsPublic = shareScope == LessonShareScope.Public;
                string json = JsonConvert.SerializeObject(sessionData);
                await archive.AddJson(json, SessionArchive.SessionData_Path);

                archive.Close();
                IsLoading = false;
                return true;
            }
            catch (Exception e)
            {
                archive.Close();
                m_Logger.Error($"{nameof(SetSessionInfo)} - Error setting session info of shareId {shareId}, scope {shareScope} : {e}");
                IsLoading = false;
                return false;
            }
        }
        private void Edit(object param)
        {
            
        }
        // Invoke Upload/Share Popup
        private async void Share(object param)
        {
            // An Unlisted lesson is first promoted to Organisation or Public in the archive and
            // then in Info, with the current selection cleared beforehand. If the archive write
            // fails, a popup is shown and the share dialog is not opened; lessons in any other
            // scope go straight to the dialog.
            if (Info.ShareScope == LessonShareScope.Unlisted)
            {
                LessonsHandler.ResetSelection();

                LessonShareScope shareScope = Data.Instance.PlatformUser.HasOrganisation ? LessonShareScope.Organisation : LessonShareScope.Public;

                bool success = await SetSessionInfo(Info.ShareID, shareScope);
                if (success)
                {
                    Info.ShareScope = shareScope;
                    Data.Instance.SyncProjectsVisibility();
                }
                else
                {
                    Data.Instance.ShowPopup(LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorSharingLesson"), null);
                    return;
                }
            }
            LessonsHandler.ShareLesson(this);
        }

        /// <summary>
        /// Confirming the popup executes RemoveCloudCommand.
        /// </summary>
        private void RemoveFromCloudConfirmation(object param)
        {
            Data.Instance.ShowPopupCustomConfirmation(LocalisationManager.Instance.Translate("Launcher_Lesson_RemoveFromCloudConfirmation"), LocalisationManager.Instance.Translate("General_Remove"), RemoveCloudCommand, null);
        }
        /// <summary>
        /// Marks the project removing and registers it, then deletes the remote lesson by its
        /// current share id on a worker. The response is handed back to the UI thread for
        /// OnLessonRemovedFromCloud.
        /// </summary>
        private async void RemoveFromCloudAsync(object param)
        {
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return;

            IsRemoving = true;
            AddToProcessingList();

            Thread thRemoveProject = new Thread(async args =>
            {
                var project = (Project)args;
                Thread.CurrentThread.IsBackground = true;
                GenericLessonResponse response = await LessonsHandler.DeleteRemoteLesson(Info.ShareID);

                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    project.OnLessonRemovedFromCloud(response);
                }));
            });
            thRemoveProject.Start(this);
        }
        /// <summary>
        /// A non-null parameter means the button was clicked, which also dismisses an upload error.
        /// ErrorUploading passes null so the error it sets afterwards is not cleared here. The rest
        /// runs only during an upload: it clears the flag, suspends the worker threads, cancels
        /// transfers and environment processes, and leaves the processing list.
        /// </summary>
        private void CancelUpload(object buttonClickParams)
        {
            if (IsUploadError && buttonClickParams != null)
            {
                IsUploadError = false;
            }

            if (!IsUploading)
                return;

            IsUploading = false;
            StopUploadThreads();
            m_AzureHandler?.CancelProcess();
            Data.Instance.EnvironmentData.CancelAllProcesses();
            RemoveFromProcessingList();
        }

        /// <summary>
        /// Guarded on IsUploading, and CancelUpload clears that flag. Only the first failure report
        /// of an upload sets the error, and later ones return early.
        /// </summary>
        private void ErrorUploading()
        {
            if (!IsUploading)
                return;
            CancelUpload(null);

            IsUploadError = true;
        }

        /// <summary>
        /// Runs unconditionally, clears both download flags and reports the project to Data as
        /// finished without success.
        /// </summary>
        private void CancelDownload(object buttonClickParams)
        {
            m_AzureHandler?.CancelProcess();
            Data.Instance.EnvironmentData.CancelAllProcesses();
            IsDownloading = false;
            IsDownloadError = false;
            RemoveFromProcessingList();
            Data.Instance.MarkProjectProcessDone(this, false);
        }

        /// <summary>
        /// A queued download never registered in the processing list, so leaving the queue only
        /// needs Data's queue and the flag.
        /// </summary>
        private void CancelDownloadQueued(object buttonClickParams)
        {
            Data.Instance.RemoveFromQueue(this);
            IsDownloadQueued = false;
        }

        /// <summary>
        /// Cancels the transfers, shows the error state, resets the bar and reports the project as
        /// done without success. The error flag leaves the card showing retry and cancel options
        /// bound to RetryDownloadCommand and CancelDownloadCommand.
        /// </summary>
        private void ShowDownloadError()
        {
            m_AzureHandler.CancelProcess();
            Data.Instance.EnvironmentData.CancelAllProcesses();
            IsDownloading = false;
            IsDownloadError = true;
            DownloadProgressHandler(0);
            RemoveFromProcessingList();
            Data.Instance.MarkProjectProcessDone(this, false);
        }

        /// <summary>
        /// Unlike ShowDownloadError, this leaves no error flag and does not call
        /// MarkProjectProcessDone.
        /// </summary>
        private void ShowCancelled()
        {
            m_AzureHandler.CancelProcess();
            Data.Instance.EnvironmentData.CancelAllProcesses();
            IsDownloading = false;
            IsDownloadError = false;
            DownloadProgressHandler(0);
            RemoveFromProcessingList();
        }

        private (SyviZa.Lessons.Data.Lesson lesson, bool success) ConstructUploadLesson()
        {
            // A user without an organisation always uploads as public; an organisation user keeps
            // the lesson's existing flag.
            Info.IsPublic = !Data.Instance.PlatformUser.HasOrganisation || Info.IsPublic;

            SyviZa.Lessons.Data.Lesson apiLesson = new SyviZa.Lessons.Data.Lesson();

            try
            {
                apiLesson.Name = Info.Title;
                apiLesson.Description = Info.Description;
                apiLesson.IsPublic = IsPublic;
                // CreationDate was written by GetAndSetLessonInfo with DateTime.ToString, so this
                // parse uses the same current culture. A parse failure is caught and reported
                // through the false flag.
                apiLesson.Created = DateTime.Parse(Info.CreationDate);
                apiLesson.Uploaded = false;
                return (apiLesson, true);
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(ConstructUploadLesson)} - Error Constructing an APILesson {Info.Title} : {e}");
                return (apiLesson, false);
            }
        }
        /// <summary>
        /// Supports two archive layouts: a single session data file, or separate info, media and
        /// stages files. IDs with the old prefix are migrated in place, so "SessionInfo-" followed
        /// by a GUID becomes just the GUID. An empty owner in the newer layout is filled with the
        /// current user and written back, and a non-GUID ID rejects the lesson. Any exception logs
        /// and returns false.
        /// </summary>
        private async Task<bool> GetAndSetLessonInfo(SessionArchive archive)
        {
            SessionInfo sessionInfo = null;
            List<MediaInfo> mediaInfo = null;
            string defaultEnvironment = "";

            int zoneCount = 0;
            string sessionName = Path.GetFileNameWithoutExtension(FilePath);
            string[] assets = archive.GetFileNamesInDirectory("Assets", true);

            try
            {
                string infoJsonString = Data.LoadJsonFromArchive(archive, SessionArchive.SessionData_Path);
                if (infoJsonString != string.Empty)
                {
                    SessionData sessionData = JsonConvert.DeserializeObject<SessionData>(infoJsonString);
                    // If the JSON gives no session info, sessionInfo is null and the ID check
                    // below throws, which the catch turns into false.
                    sessionInfo = sessionData?.SessionInfo;
                    
                    // convert old Lesson ID's to GUID
                    if (sessionInfo.ID.StartsWith("SessionInfo-"))
                    {
                        sessionInfo.ID = sessionInfo.ID.Replace("SessionInfo-", "");
                        string json = JsonConvert.SerializeObject(sessionData);
                        await archive.AddJson(json, SessionArchive.SessionData_Path);
                    }

                    // Checked after migration, so a prefixed GUID passes but any other ID fails
                    // the whole parse.
                    if (!Guid.TryParse(sessionInfo.ID, out Guid _))
                    {
                        return false;
                    }

                    if (string.IsNullOrWhiteSpace(sessionInfo.OwnerID))
                    {
                        sessionInfo.OwnerID = Data.Instance.PlatformUser.id;
                        string json = JsonConvert.SerializeObject(sessionData);
                        await archive.AddJson(json, SessionArchive.SessionData_Path);
                    }

                    if (sessionData.MediaList != null)
                    {
                        mediaInfo = sessionData?.MediaList;
                    }

                    // Find Default environment
                    string stagesJsonString = Data.LoadJsonFromArchive(archive, SessionArchive.StagesData_Path);
                    // The stages file lists zone names. NumScenes is their count, and the default
                    // environment comes only from the first zone's file under Stages.
                    if (!string.IsNullOrEmpty(stagesJsonString))
                    {
                        List<string> zones = JsonConvert.DeserializeObject<List<String>>(stagesJsonString);
                        zoneCount = zones.Count;
                        if (zoneCount > 0)
                        {
                            string zoneJsonString = Data.LoadJsonFromArchive(archive, Path.Combine("Stages", zones[0] + ".json"));
                            Dictionary<string, List<SessionSerializableObject>> zoneData = JsonConvert.DeserializeObject<Dictionary<string, List<SessionSerializableObject>>>(zoneJsonString);
                            defaultEnvironment = GetDefaultEnvironmentName(zoneData);
                        }
                    }
                }
                else
                {
                    // Legacy layout: info, media and stages are separate files. A missing info
                    // file is allowed here, and the fallbacks below then apply.
                    string sessionInfoJsonString = Data.LoadJsonFromArchive(archive, SessionArchive.InfoData_Path);
                    string mediaJson = Data.LoadJsonFromArchive(archive, SessionArchive.FileData_Path);
                    string stagesJson = Data.LoadJsonFromArchive(archive, SessionArchive.StagesData_Path);
                    if (!string.IsNullOrEmpty(sessionInfoJsonString))
                    {
                        sessionInfo = JsonConvert.DeserializeObject<SessionInfo>(sessionInfoJsonString);
                        if (sessionInfo.ID.StartsWith("SessionInfo-"))
                        {
                            sessionInfo.ID = sessionInfo.ID.Replace("SessionInfo-", "");
                            string json = JsonConvert.SerializeObject(sessionInfo);
                            await archive.AddJson(json, SessionArchive.InfoData_Path);
                        }

                        if (!Guid.TryParse(sessionInfo.ID, out Guid _))
                        {
                            return false;
                        }
                    }

                    if (!string.IsNullOrEmpty(mediaJson))
                    {
                        mediaInfo = JsonConvert.DeserializeObject<List<MediaInfo>>(mediaJson);
                    }

                    if (!string.IsNullOrEmpty(stagesJson))
                    {
                        // Legacy stages JSON wraps the zone names in an object instead of a bare
                        // list; otherwise the first-zone lookup is the same.
                        LegacyZoneInfo zones = JsonConvert.DeserializeObject<LegacyZoneInfo>(stagesJson);
                        zoneCount = zones.ZoneFileNames.Count;
                        // Find Default Environment
                        if (zoneCount > 0)
                        {
                            string zoneJsonString = Data.LoadJsonFromArchive(archive, Path.Combine("Stages", zones.ZoneFileNames[0] + ".json"));
                            var zoneData = JsonConvert.DeserializeObject<Dictionary<string, List<SessionSerializableObject>>>(zoneJsonString);

                            defaultEnvironment = GetDefaultEnvironmentName(zoneData);
                        }
                    }
                }

                // With no session info the title falls back to the file name without extension,
                // the scope to NotShared and the lists to empty ones.
                Info.ID = sessionInfo != null ? sessionInfo.ID : string.Empty;
                Info.OwnerID = sessionInfo != null ? sessionInfo.OwnerID : string.Empty;
                Info.Title = sessionInfo != null ? sessionInfo.Title : sessionName;
                Info.Description = sessionInfo != null ? sessionInfo.Description : string.Empty;
                Info.IsPublic = sessionInfo != null && sessionInfo.IsPublic;
                Info.ShareScope = sessionInfo != null ? sessionInfo.ShareScope : LessonShareScope.NotShared;
                Info.Tags = sessionInfo != null ? sessionInfo.Tags : new List<string>();
                Info.Attachments = sessionInfo != null ? sessionInfo.Attachments : new List<SessionFile>();
                Info.Screenshots = sessionInfo != null ? sessionInfo.Screenshots : new List<SessionFile>();
                Info.ShareID = sessionInfo != null ? sessionInfo.ShareID : string.Empty;
                // The stored date is normalised through the helper and then printed with the
                // current culture. ConstructUploadLesson and LocalCreationDateString read it back
                // in that form.
                Info.CreationDate = sessionInfo != null ? DateTimeHelper.TryParseDateTime(sessionInfo.CreationDate).ToString() : string.Empty;

                // The media list count is preferred; without one, the number of files under Assets
                // is used instead.
                NumAttachments = mediaInfo != null ? mediaInfo.Count : assets.Length;
                NumScenes = zoneCount;
                FileName = sessionName;
                m_DefaultEnvironmentName = defaultEnvironment;

                return true;
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(GetAndSetLessonInfo)} - Error getting/setting lesson info {archive} : {e}");
                return false;
            }
        }

        /// <summary>
        /// Favourite button event listener
        /// </summary>
        private void Favourite(object param)
        {
            // The flag flips first, so LessonsHandler receives the new state.
            IsFavourite = !IsFavourite;
            LessonsHandler.FavouriteProject(this, IsFavourite);
        }

        /// <summary>
        /// This is to ensure our buttons visibility does not change in certain pages when we swap pages
        /// Mainly, we won't allow users to Select nor Favorite Lessons when they're not in the Lessons page.
        /// </summary>
        /// <param name="pageOpened"></param>
        /// <param name="pageClosed"></param>
        private void OnPageOpened(PageType pageOpened, PageType pageClosed)
        {
            // The handler's arguments are not used; the current page is read from PagesManager
            // instead.
            var isMyLibrary = PagesManager.Instance.CurrentPage == PageType.MyLibrary;
            // Only the notification matters here, because the CanSelectVisibility setter ignores
            // the value and the getter recomputes it from the page and the lesson state.
            CanSelectVisibility = isMyLibrary && IsLocallyAvailable ? Visibility.Visible : Visibility.Hidden;
        }

        /// <summary>
        /// Check if project is favourited and changes its value and UI if it is
        /// </summary>
        private void CheckFavourite()
        {
            // Favourites are matched by title, so lessons with the same title share one favourite
            // state.
            IsFavourite = LessonsHandler.FavouriteList.Contains(Info.Title);
        }

        /// <summary>
        /// Event received after removing the lesson from the cloud is done.
        /// </summary>
        private async void OnLessonRemovedFromCloud(GenericLessonResponse response)
        {
            // On success the share fields are cleared in the archive first and in memory only if
            // that write succeeded. On failure the server's message is preferred over the generic
            // text. Either way the removing flag and processing entry are cleared and project
            // visibility is synced.
            if (response.Success)
            {
                bool success = await SetSessionInfo(string.Empty, LessonShareScope.NotShared);
                if (success)
                {
                    Info.ShareScope = LessonShareScope.NotShared;
                    Info.ShareID = string.Empty;
                }
                else
                {
                    Data.Instance.ShowPopup(LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorRemovingLesson"), null);
                }
            }
            else
            {
                string message = LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorRemovingLesson");
                if (!string.IsNullOrWhiteSpace(response.Message))
                    message = response.Message;

                Data.Instance.ShowPopup(message, null);
            }

            IsRemoving = false;
            RemoveFromProcessingList();
            Data.Instance.SyncProjectsVisibility();
        }

        /// <summary>
        /// The processing list is shared across all projects and holds uploads, downloads and
        /// removals alike, so CanUploadLesson counts them all against the upload allowance.
        /// CanShareVisibility is raised because BeingProcessed reads this list.
        /// </summary>
        private void AddToProcessingList()
        {
            if (Data.Instance != null)
            {
                Data.Instance.CurrentlyProcessedProjects.Add(this);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShareVisibility)));
            }

            LessonsHandler.ResetSelection();
        }

        /// <summary>
        /// Called on every completion, cancel and error path, so each AddToProcessingList has a
        /// matching removal. The selection is reset as in AddToProcessingList.
        /// </summary>
        private void RemoveFromProcessingList()
        {
            if (Data.Instance != null)
            {
                Data.Instance.CurrentlyProcessedProjects.Remove(this);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanShareVisibility)));
            }

            LessonsHandler.ResetSelection();
        }

        private bool BeingProcessed()
        {
            return Data.Instance != null && Data.Instance.CurrentlyProcessedProjects.Contains(this);
        }

        /// <summary>
        /// Suspends each stored upload thread that is still alive from a separate worker, then
        /// returns. The references are kept, since only a finished upload clears them.
        /// </summary>
        private void StopUploadThreads()
        {
            Thread thread = new Thread(args =>
            {
                try
                {
                    var project = (Project)args;
                    Thread.CurrentThread.IsBackground = true;
                    if (project.m_UploadLessonMetadataThread != null && project.m_UploadLessonMetadataThread.IsAlive)
                        project.m_UploadLessonMetadataThread.Suspend();
                    if (project.m_UploadLessonFileThread != null && project.m_UploadLessonFileThread.IsAlive)
                        project.m_UploadLessonFileThread.Suspend();
                    if (project.m_UpdateLessonThread != null && project.m_UpdateLessonThread.IsAlive)
                        project.m_UpdateLessonThread.Suspend();
                }
                catch (ThreadAbortException te)
                {
                    m_Logger.Warning($"{nameof(StopUploadThreads)} - Abort {te}");
                }
                catch (Exception e)
                {
                    m_Logger.Error($"{nameof(StopUploadThreads)} - Error {e}");
                }
            });
            thread.Start(this);
        }

        /// <summary>
        /// Fails if the token check fails, and passes when uploads are unlimited. When used uploads
        /// are at or above the licence maximum, a popup fills $X, $Y and $Z; for example 10 used of
        /// 10 gives X=10, Y=10, Z=1. It also refuses when the processing list already holds as many
        /// projects as remain; for example 7 used, max 10 and 3 processing give X=10, Y=10, Z=1.
        /// </summary>
        private async Task<bool> CanUploadLesson()
        {
            if(!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return false;

            if (LessonsHandler.NoLimitLessonUpload)
                return true;

            int numOfUploadedLessons = LessonsHandler.NumOfUploadedLessons;
            int maxNumOfUpload = Data.Instance.LicenceInfo.Policies.Lessons.MaxLessonUploadCount;
        
            // Check if current upload lessons are already more than or equal than the max allowed by user's licence
            if (numOfUploadedLessons >= maxNumOfUpload)
            {
                // Placeholders missing from the translation are only logged; the message is still
                // shown with whatever replacements apply.
                string message = LocalisationManager.Instance.Translate("Launcher_LessonUploadThresholdReachedWarning");
            
                // This is to avoid nullification of translation in the future.
                if (!(message.Contains("$X") && message.Contains("$Y") && message.Contains("$Z")))
                    m_Logger.Error($"{nameof(CanUploadLesson)} - Localised text of 'Launcher_LessonUploadThresholdReachedWarning' is incorrect, doesn't have $X or $Y or $Z");

                string contactUs = LocalisationManager.Instance.Translate("Launcher_ContactToUpgradeLicence");
                string contactText = LocalisationManager.Instance.Translate("Launcher_Contact");
                message = message.Replace("$X", numOfUploadedLessons.ToString());
                message = message.Replace("$Y", maxNumOfUpload.ToString());
                int exceedAmount = numOfUploadedLessons - maxNumOfUpload + 1;
                message = message.Replace("$Z", exceedAmount.ToString());
                message = message + " " + contactUs;

                Data.Instance.ShowPopupCustomConfirmation(message, contactText, new DelegateCommand(ContactUs, null), null);
                return false;
            }
      
            //Calculate remaining upload allowance
            int remainingLessonsUploadCount = maxNumOfUpload - numOfUploadedLessons;
            // Check if current number of lessons that are being processed are already more than or equal than remaining lesson upload count.
            if (Data.Instance.CurrentlyProcessedProjects.Count >= remainingLessonsUploadCount)
            {
                string message = LocalisationManager.Instance.Translate("Launcher_LessonUploadThresholdReachedWarning");
            
                if (!(message.Contains("$X") && message.Contains("$Y") && message.Contains("$Z")))
                    m_Logger.Error($"{nameof(CanUploadLesson)} - Localised text of 'Launcher_LessonUploadThresholdReachedWarning' is incorrect, doesn't have $X or $Y or $Z");
            
                string contactUs = LocalisationManager.Instance.Translate("Launcher_ContactToUpgradeLicence");
                string contactText = LocalisationManager.Instance.Translate("Launcher_Contact");
                message = message.Replace("$X", (numOfUploadedLessons + remainingLessonsUploadCount).ToString());
                message = message.Replace("$Y", maxNumOfUpload.ToString());
                int exceedAmount = numOfUploadedLessons + remainingLessonsUploadCount - maxNumOfUpload + 1;
                message = message.Replace("$Z", exceedAmount.ToString());
                message = message + " " + contactUs;
            
                Data.Instance.ShowPopupCustomConfirmation(message, contactText, new DelegateCommand(ContactUs, null), null);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Opens the contact page through the URL helper and its fixed key.
        /// </summary>
        private void ContactUs(object param)
        {
            UrlHelper.LaunchWebsite("contact");
        }
        #endregion // Implementation
    }
}
