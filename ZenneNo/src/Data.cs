/*
 * Holds the launcher's shared state in one instance, built when the type is first used, and
 * exposes it to WPF bindings by raising PropertyChanged by hand after each change. Building the
 * instance restores stored sign-in data. When online, it then fetches home page sections and
 * starts a background thread that merges server and locally installed applications into Lesson
 * objects, downloading five images per app while counters drive a progress bar. Local project
 * archives in the sessions folder are listed into Projects, parsed on a second background thread,
 * and patched by CheckProjectCreated, CheckProjectDeleted and CheckProjectRenamed. Shared-project
 * downloads run one at a time, and the rest wait in ProjectsQueued. Popups, lesson info panels and
 * window switches are raised as events or opened directly for the views to show.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using ZenneNo.Behaviours;
using ZenneNo.Localisation;
using ZenneNo.Logger;
using ZenneNo.Properties;
using ZenneNo.Shared;
using ZenneNo.Shared.Versions;
using ZenneNo.Utilities;
using SyviZa.Users;
using SyviZa.Users.Data;
using Newtonsoft.Json;
using Serilog;
using Application = ZenneNo.Shared.Versions.Application;

namespace ZenneNo
{
    public partial class Data : INotifyPropertyChanged
    {
        #region IDs

        /// <summary>
        /// Ids compared with each application's Id. EdifyAppId marks the teaching app (the Lesson
        /// Creator), and EdifyHubAppId and ContentLibraryAppId mark two apps that are built as
        /// lessons but never shown as lessons and get no media folder in
        /// CreateLessonMediaFoldersWithID.
        /// </summary>
        private static readonly string EdifyAppId = "<EDIFY_APP_ID>";
        private static readonly string EdifyHubAppId = "<EDIFY_HUB_APP_ID>";
        private static readonly string ContentLibraryAppId = "<CONTENT_LIBRARY_APP_ID>";

        #endregion

        #region Events and delegates

        /// <summary>
        /// Every event starts with an empty handler, so it is never null and raising it with no
        /// subscriber does nothing; calls such as ProjectsRefreshed() and PopupRequest(...) below
        /// rely on this and skip a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = (d, e) => { };
        public event Action LibraryUpdateRequested = () => { };
        public event Action ProjectsRefreshed = () => { };
        public event Action<bool> ProjectsLoading = (d) => { };
        public event Action<Lesson, bool> LessonInfoDisplayRequested = (d, e) => { };
        public event Action GoToEdifyTeacherTabFromHome = () => { };
        public event Action<Lesson> LessonInfoHideRequested = (d) => { };
        public event Action<string, ICommand, ICommand> PopupRequest = (d, e, i) => { };
        public event Action<string, ICommand> PopupRequestOneButton = (d, e) => { };
        public event Action<string, string, ICommand, ICommand> PopupRequestCustomConfirmation = (d, e, i, l) => { };
        public event Action<string, string, string, ICommand, ICommand> PopupRequestCustomConfirmationAndTitle = (d, e, i, l, o) => { };
        public event Action<string, ICommand, ICommand> PopupRequestRetry = (d, e, i) => { };
        public event Action PopupHideRequest = () => { };
        public event Action<string[], string[], ICommand> EventParticipantsPopupRequest = (d, e, i) => { };
        public event Action EventParticipantsPopupHideRequest = () => { };
        public event Action LessonImagesSetupFinished = () => { };

        #endregion
        
        #region Commands properties

        /// <summary>
        /// Built in the constructor as DelegateCommand instances; OpenLessonCreatorCommand is
        /// allowed only while CanOpenLessonCreator sees LessonCreatorInstalled true.
        /// </summary>
        public ICommand CreateNewProjectCommand { get; set; }
        public ICommand OpenLessonCreatorCommand { get; set; }
        public ICommand ExitAppCommand { get; set; }

        #endregion
        
        #region Resources

        /// <summary>
        /// Its Args receive the signed-in user's first name in SetProfilePhotoAndInitials.
        /// </summary>
        public TranslationData Greeting = new TranslationData("Launcher_Main_Greeting");

        #endregion
        
        #region Singleton

        /// <summary>
        /// The static initializer runs LoadData once, on first use of the type, so construction,
        /// the home page fetch and the lesson-loading thread all start at that moment. Code on the
        /// loading thread and the timer reads ms_Instance, which holds a value only after LoadData
        /// has returned.
        /// </summary>
        private static Data ms_Instance = LoadData();

        public static Data Instance => ms_Instance;

        #endregion

        #region Launcher specific

        /// <summary>
        /// Set to false by OpenInitWindow, OpenLandingWindow and OpenMainWindow before they close
        /// the current window.
        /// </summary>
        public static bool ShutdownOnClose { get; set; } = true;

        /// <summary>
        /// Set by CreateAndAddLessons when the installed teaching app lesson is added, and
        /// recalculated from scratch by RescanInstalled.
        /// </summary>
        public bool LessonCreatorInstalled { get; set; } = false;

        /// <summary>
        /// Release version of the teaching app, taken from its local entry in CreateAndAddLessons
        /// or from the lesson's AppData in RescanInstalled; read by LessonCreatorV1orGreator.
        /// </summary>
        public string LessonCreatorVersionNumber { get; set; }

        /// <summary>
        /// The major version, the number before the first dot, must be 1 or more, so "1.4", "2.0"
        /// and "10.0" pass. No recorded version does not. The version is read only after the
        /// installed check.
        /// </summary>
        public bool LessonCreatorV1orGreator => LessonCreatorInstalled && int.TryParse(LessonCreatorVersionNumber?.Split('.')[0], out int major) && major >= 1;

        #endregion
        
        #region Projects Data

        /// <summary>
        /// Locally available project archives from the sessions folder, filled by LoadProjects and
        /// patched by the CheckProject* methods.
        /// </summary>
        public ObservableCollection<Project> Projects { get; } = new ObservableCollection<Project>();

        /// <summary>
        /// DownloadProject adds to this only while it is empty, so it holds the single active
        /// download, which MarkProjectProcessDone removes.
        /// </summary>
        public ObservableCollection<Project> ProjectsDownloading { get; } = new ObservableCollection<Project>();

        /// <summary>
        /// Downloads waiting their turn in first-in, first-out order; DownloadNextOnQueue takes
        /// index 0.
        /// </summary>
        public ObservableCollection<Project> ProjectsQueued { get; } = new ObservableCollection<Project>();

        public bool IsProjectDownloading => ProjectsDownloading.Count > 0;
        
        /// <summary>
        /// Chooses the order used by GetAllSortedProjects and GetSortedLessonsWithoutCreator: 0
        /// title ascending, 1 title descending, 2 newest first, 3 oldest first; any other value
        /// behaves like 0. Call ProjectsOrdered after changing it so bindings read the lists again.
        /// </summary>
        public int SortByProjectsIndex = 0;

        #endregion

        #region Lessons Data

        /// <summary>
        /// One Lesson per server application, rebuilt by CreateAndAddLessons; LocalLessons holds
        /// the subset whose Id also appears in the local application list.
        /// </summary>
        public ObservableCollection<Lesson> Lessons { get; } = new ObservableCollection<Lesson>();

        public ObservableCollection<Lesson> LocalLessons { get; } = new ObservableCollection<Lesson>();

        /// <summary>
        /// Computed on every read, with remote downloadable projects left out; AllProjects below
        /// includes them. Bindings see a change only when the property name is raised, as in
        /// SyncProjectsVisibility or SharedChanged.
        /// </summary>
        public IEnumerable<Project> VisibleProjects
        {
            get
            {
                return GetAllSortedProjects(false);
            }
        }
        
        public IEnumerable<Project> AllProjects
        {
            get
            {
                return GetAllSortedProjects(true);
            }
        }

        /// <summary>
        /// A project counts as shared when its scope is Organisation or Public, or when it isn't
        /// locally available yet, so a downloading or downloadable entry shows here whatever its
        /// scope.
        /// </summary>
        public IEnumerable<Project> SharedProjects
        {
            get
            {
                return AllProjects.Where(p => p.Info.ShareScope == LessonShareScope.Organisation || p.Info.ShareScope == LessonShareScope.Public || p.IsLocallyAvailable == false);
            }
        }

        public IEnumerable<Project> OrganisationSharedProjects
        {
            get
            {
                return SharedProjects.Where(sp => sp.Info.ShareScope == LessonShareScope.Organisation);
            }
        }
        
        public IEnumerable<Project> PublicSharedProjects
        {
            get
            {
                return SharedProjects.Where(sp => sp.Info.ShareScope == LessonShareScope.Public);
            }
        }

        /// <summary>
        /// Remote projects offered for download; MarkProjectAsDownloadable keeps out duplicates and
        /// share ids already waiting in the queue.
        /// </summary>
        public ObservableCollection<Project> DownloadableProjects { get; } = new ObservableCollection<Project>();

        /// <summary>
        /// Installed lessons shown as lessons, by SortPriority then title; unlike
        /// InstalledWithoutLessonCreator it ignores SortByProjectsIndex and keeps the teaching app.
        /// </summary>
        public IEnumerable<Lesson> Installed => Lessons.Where(l => l.IsInstalled && l.ShouldShowAsLesson).OrderBy(l => l.AppData.SortPriority).ThenBy(l => l.Title);

        public IEnumerable<Lesson> InstalledWithoutLessonCreator => GetSortedLessonsWithoutCreator();

        /// <summary>
        /// Counts a lesson that has an update, is updating, or isn't installed, and leaves out the
        /// teaching app. For example, three uninstalled apps and one outdated app give NumUpdates
        /// 4. HasUpdates and NumUpdates run the whole query again on each read.
        /// </summary>
        public IEnumerable<Lesson> Updates => OrderedLessonsWithoutLessonCreator.Where(l => l.HasUpdate || l.IsUpdating || !l.IsInstalled).OrderBy(l => l.AppData.SortPriority).ThenBy(l => l.Title);

        public IEnumerable<Lesson> OrderedLessons => Lessons.OrderBy(l => l.AppData.SortPriority).ThenBy(l => l.Title);

        public IEnumerable<Lesson> OrderedLessonsWithoutLessonCreator => GetOrdered();

        /// <summary>
        /// The carousel needs at least one image, so it keeps lessons with HasImages that are also
        /// shown as lessons.
        /// </summary>
        public IEnumerable<Lesson> OrderedLessonsOnCarousel => OrderedLessonsWithoutLessonCreator.Where(l => l.HasImages && l.ShouldShowAsLesson);

        public IEnumerable<Lesson> GetOrdered()
        {
            return OrderedLessons.Where(l => !IsTeachingAppLesson(l));
        }

        public bool HasUpdates => Updates.Any();

        public int NumUpdates => Updates.Count();

        /// <summary>
        /// Set to true and false by the LoadProjects background thread on the UI thread, with
        /// ProjectsLoading raised alongside.
        /// </summary>
        public bool IsProjectsLoading { get; set; } = false;

        /// <summary>
        /// Projects whose archive is being worked on elsewhere; LoadProjects reuses these instances
        /// instead of creating new ones for the same file path.
        /// </summary>
        public ObservableCollection<Project> CurrentlyProcessedProjects { get; } = new ObservableCollection<Project>();

        #endregion

        #region Homepage Data

        public ObservableCollection<HomePageSectionData> HomePageSections { get; } = new ObservableCollection<HomePageSectionData>();

        #endregion

        #region Loading Bar Data

        /// <summary>
        /// Stays true until FinishLesson counts the last lesson; LoadData also sets it to true
        /// after starting the load.
        /// </summary>
        public bool ImagesLoading { get; set; } = true;

        /// <summary>
        /// Counters reset by LoadLessons on the UI thread and advanced by FinishImage and
        /// FinishLesson on the UI thread; TotalImagesToSetup is five times TotalLessonsToSetup.
        /// </summary>
        public int TotalFinishedImages { get; set; } = 0;

        public int TotalImagesToSetup { get; set; }

        public int TotalFinishedLessons { get; set; } = 0;

        public int TotalLessonsToSetup { get; set; }

        /// <summary>
        /// Percent from 0 to 100 set by FinishLesson; the radial form turns it into degrees, for
        /// example 50 gives 360 × 0.5 = 180.
        /// </summary>
        public double LoadingLessonsProgess { get; set; } = 0;

        public double LoadingLessonsProgessRadial => 360d * (LoadingLessonsProgess / 100d);

        /// <summary>
        /// Percent of projects parsed in the LoadProjects pass, for example the 2nd of 4 gives 50.
        /// </summary>
        public int LessonsLoadingProgressValue { get; set; }

        #endregion

        #region Data For Data Bindings

        public bool AreNoProjects => Projects.Count == 0;

        public bool LessonCreatorNotInstalled => !LessonCreatorInstalled;

        /// <summary>
        /// The exemplar projects message shows only with the Lesson Creator installed, no local
        /// projects and no download running.
        /// </summary>
        public bool ShowExemplarProjectsMessage => LessonCreatorInstalled && AreNoProjects && !IsProjectDownloading;
        /// <summary>
        /// True when no installed lesson other than the teaching app is shown and the installation
        /// is online.
        /// </summary>
        public bool ShowExemplarLessonsMessage => InstalledWithoutLessonCreator.Count() == 0 && Instance.IsOnlineInstallation;

        /// <summary>
        /// True only when AllProjects holds no organisation-shared project and DownloadableProjects
        /// holds no non-public one; for example, a single public downloadable project still gives
        /// true.
        /// </summary>
        public bool ShowNoOrganisationSharedMessage
        {
            get
            {
                if(OrganisationSharedProjects.Count() == 0)
                {
                    return DownloadableProjects.Where(dp => !dp.IsPublic).Count() == 0;
                }
                return false;
            }
        }
        
        /// <summary>
        /// Mirror of the organisation check for public projects: true when neither a public shared
        /// project nor a public downloadable one exists.
        /// </summary>
        public bool ShowNoPublicSharedMessage
        {
            get
            {
                if(PublicSharedProjects.Count() == 0)
                {
                    return DownloadableProjects.Where(dp => dp.IsPublic).Count() == 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Follows NumNewLessons; InstalledChanged raises both names.
        /// </summary>
        public bool HasNewLessons => NumNewLessons > 0;

        public int NumNewLessons { get; set; } = 0;
        
        public bool LessonCreatorHasUpdate { get; set; } = false;
        
        #endregion
        
        #region Login / Sign Out

        /// <summary>
        /// Reads the stored settings on each access, not a cached value.
        /// </summary>
        public bool SignedInBefore => HasSignedInBefore();

        /// <summary>
        /// Reads through PlatformUser, so it throws NullReferenceException while PlatformUser is
        /// null.
        /// </summary>
        public string UserName => PlatformUser.email;

        /// <summary>
        /// Restored from stored settings in the constructor after an earlier sign-in, or replaced
        /// by SetTokenData; StoreSignInData saves them back. AccessToken is sent to GetAccountAsync
        /// and placed on the Lesson Creator command line.
        /// </summary>
        public string AccessToken { get; set; } = null;

        public string RefreshToken { get; set; } = null;

        public string AccessTokenExpiry { get; set; } = null;
        
        /// <summary>
        /// Evaluated through the launcher settings on each read.
        /// </summary>
        public bool IsOnlineInstallation => !ZenneNo.Shared.Data.LauncherSettings.IsOfflineInstallation();

        #endregion

        #region Platform User related

        /// <summary>
        /// Deserialized from stored settings in the constructor, or rebuilt from claims in
        /// SetAccountAndLicenceUsingClaimsAsync; photo and initials are derived from it.
        /// </summary>
        public PlatformUser PlatformUser;

        /// <summary>
        /// False until the profile photo has finished downloading; initials are shown while it is
        /// false.
        /// </summary>
        public bool Platform_ShowPhoto { get; set; } = false;

        public BitmapImage Platform_Photo { get; set; } = null;

        public bool Platform_ShowInitials => !Platform_ShowPhoto;

        public string Platform_Initials { get; set; } = null;
        
        #endregion
        
        #region Licence

        /// <summary>
        /// Null before sign-in, and reset to null when claims describe an inactive licence.
        /// </summary>
        public LicenceInfo LicenceInfo;

        /// <summary>
        /// Maps the licence to a display string: null or inactive gives the translated unlicensed
        /// text; an empty type or Individual gives the subscription text; Corporate gives the
        /// institutional text; any other type name is shown as stored.
        /// </summary>
        public string LicenceType => LicenceInfo != null && LicenceInfo.IsActive
                                         ? string.IsNullOrEmpty(LicenceInfo.LicenceType)
                                             ? LocalisationManager.Instance.Translate("Launcher_Licence_Subscription")
                                             : LicenceInfo.LicenceType == FormalLicenceType.Corporate.ToString()
                                                 ? LocalisationManager.Instance.Translate("Launcher_Licence_Institutional")
                                                 : LicenceInfo.LicenceType == FormalLicenceType.Individual.ToString()
                                                     ? LocalisationManager.Instance.Translate("Launcher_Licence_Subscription")
                                                     : LicenceInfo.LicenceType
                                         : LocalisationManager.Instance.Translate("General_Unlicenced");
        
        /// <summary>
        /// ReleaseVersion of the locally registered application whose Id is EdifyHubAppId, or an
        /// empty string when it isn't registered.
        /// </summary>
        public string LauncherVersion => Shared.Data.LauncherSettings.GetApplications().Where(e => e.Id == EdifyHubAppId).Select(e => e.ReleaseVersion).DefaultIfEmpty(string.Empty).First();

        /// <summary>
        /// Formatted with "d", the current culture's short date pattern. Gives "N/A" with no
        /// licence, an inactive licence, or an Offline licence type.
        /// </summary>
        public string LicenceExpiryDate => LicenceInfo != null && LicenceInfo.IsActive && LicenceInfo.LicenceType != FormalLicenceType.Offline.ToString()
                                               ? LicenceInfo.ExpiryAsDateTime.ToString("d")
                                               : "N/A";
        public bool IsLicenced => LicenceInfo != null && LicenceInfo.IsActive;

        #endregion
        
        #region Local directories data

        /// <summary>
        /// Static because the static LoadProjects reads it; every constructor call sets it again to
        /// the same folder.
        /// </summary>
        private static string m_SessionsFolderPath;

        public static string SessionsFolderPath => m_SessionsFolderPath;
        
        /// <summary>
        /// Watches the sessions folder; LoadProjects turns its events off for the whole parse pass.
        /// </summary>
        private EdifyFileSystemWatcher m_EdifyFileSystemWatcher;

        /// <summary>
        /// Media root assigned on the lesson-loading thread before CreateAndAddLessons builds
        /// per-app folders under it.
        /// </summary>
        private string m_baseMediaPath;

        public EdifyFileSystemWatcher EdifyFileSystemWatcher => m_EdifyFileSystemWatcher;
        
        #endregion
        
        #region Data Managers
        
        /// <summary>
        /// Static timer and thread shared by LoadLessons, CheckForInternetConnection and
        /// FinishLesson.
        /// </summary>
        private static DispatcherTimer m_InternetCheckTimer;

        private static Thread m_loadLessonsThread;

        private EnvironmentData m_EnvironmentData;

        public EnvironmentData EnvironmentData => m_EnvironmentData;

        /// <summary>
        /// Thumbnails are requested from it with a callback that receives the image, as in
        /// CheckProjectCreated and LoadProjects.
        /// </summary>
        private EnvironmentThumbnailData m_EnvironmentThumbnailData;

        public EnvironmentThumbnailData EnvironmentThumbnailData => m_EnvironmentThumbnailData;

        #endregion


        private readonly ILogger m_Logger;

        /// <summary>
        /// Left null when the configured API URL isn't a valid absolute URI.
        /// </summary>
        private readonly UsersAPI m_UsersAPI;

        private bool m_IsDevelopment;

        /// <summary>
        /// Each app's media is fetched from this base followed by "/{Id}/" and a file name such as
        /// Icon.png.
        /// </summary>
        private string m_LessonMediaOnlineBaseURL = "https://storage.example/launchermedia/LessonMedia";

        public bool IsDevelopment => m_IsDevelopment;
        
        /// <summary>
        /// Private, so LoadData, through the static initializer, is the only place an instance is
        /// created.
        /// </summary>
        private Data(ILogger logger = null)
        {
            m_Logger = logger ?? LauncherLoggerFactory.GetLogger<Data>();
            
            m_Logger.Information($"{nameof(Data)} - Initializing Data...");

            string publicAPIURL = ConfigurationManager.AppSettings["EdifyPublicAPIURL"];
            
            // A missing (null), empty or relative setting fails this check, so UsersAPI is never
            // created and the development flag stays false.
            if(Uri.IsWellFormedUriString(publicAPIURL, UriKind.Absolute))
            {
                m_UsersAPI = new UsersAPI(publicAPIURL);
                
                // Ordinal, case-sensitive substring test on the configured URL.
                m_IsDevelopment = publicAPIURL.Contains("edifydev");
                
                m_Logger.Information($"{nameof(Data)} - Development Build = ${m_IsDevelopment}");
            }
            else
            {
                m_Logger.Error($"{nameof(Data)} - PublicAPI URL is invalid");
            }

            // A fixed chain of subfolders under the user's Personal (Documents) folder;
            // CreateDirectory below also creates any missing parent folders.
            m_SessionsFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"Sublime", @"Edify", @"Sessions");
            
            if(!Directory.Exists(m_SessionsFolderPath))
            {
                Directory.CreateDirectory(m_SessionsFolderPath);
            }

            // Command creation and restoring sign-in data share one try block: if the stored JSON
            // fails to deserialize, the error is logged and construction carries on with whatever
            // was assigned before the failure.
            try
            {
                CreateNewProjectCommand = new DelegateCommand(CreateNewProject, CanCreateNewProject);
                OpenLessonCreatorCommand = new DelegateCommand(OpenLessonCreator, CanOpenLessonCreator);
                ExitAppCommand = new DelegateCommand(ExitApp);

                if(SignedInBefore)
                {
                    string platformUser = ZenneNo.Shared.Data.LauncherSettings.GetUser();
                    PlatformUser = JsonConvert.DeserializeObject<PlatformUser>(platformUser);

                    string licenceInfo = ZenneNo.Shared.Data.LauncherSettings.GetUserLicence();
                    LicenceInfo = JsonConvert.DeserializeObject<LicenceInfo>(licenceInfo);

                    AccessToken = ZenneNo.Shared.Data.LauncherSettings.GetUserToken();
                    AccessTokenExpiry = ZenneNo.Shared.Data.LauncherSettings.GetAccessTokenExpiry();
                    RefreshToken = ZenneNo.Shared.Data.LauncherSettings.GetUserRefreshToken();
                }
            }
            catch(Exception e)
            {
                m_Logger.Error($"{nameof(Data)} - Error setting {nameof(Data)} instance : {e}");
            }

            // Created after the try block, so these exist even when restoring sign-in data fails.
            m_EnvironmentData = new EnvironmentData();

            m_EnvironmentThumbnailData = new EnvironmentThumbnailData();

            m_EdifyFileSystemWatcher = new EdifyFileSystemWatcher(m_SessionsFolderPath);
        }

        /// <summary>
        /// Loads all the initial data such as:
        /// - Lessons
        /// - Home page data
        /// </summary>
        private static Data LoadData()
        {
            // Without internet the instance comes back with no home page, no lessons and no
            // connection timer. An offline installation skips the home page and lesson loading but
            // still reaches the end.
            Data newData = new Data();
            
            // Check that we have an internet connection
            if (!ZenneNo.Shared.UrlHelper.IsConnectedToInternet())
            {
                newData.m_Logger.Error($"{nameof(Data)} - No internet connection");

                return newData;
            }

            // Download homepage data
            if (!ZenneNo.Shared.Data.LauncherSettings.IsOfflineInstallation())
            {
                // RefreshHomePage returns before any section has arrived, because GetHomePageMedia
                // is async void.
                newData.RefreshHomePage();

                // Start pulling down lessons; an offline installation has no web applications
                LoadLessons(newData);
            }

            // Cleared only by FinishLesson once every lesson counted in TotalLessonsToSetup has
            // been added.
            newData.ImagesLoading = true;

            newData.m_Logger.Information($"{nameof(Data)} - Data initialized");
            return newData;
        }
        
        private bool HasSignedInBefore()
        {
            return ZenneNo.Shared.Data.LauncherSettings.SignedInBefore();
        }

        private static void LoadLessons(Data data)
        {
            // Runs on its own thread. Server and local application lists are merged in phase 1,
            // and the progress counters are reset on the UI thread before CreateAndAddLessons
            // starts the per-app work.
            m_loadLessonsThread = new Thread(() =>
            {
                data.m_Logger.Information($"{nameof(LoadLessons)} - Loading lessons...");

                // Marked as a background thread so it doesn't keep the process alive at shutdown.
                Thread.CurrentThread.IsBackground = true;

                BitmapImage defaultProfileIcon = ImageHelper.LoadBitmap("Resources/Icons/Profile.png");
                // Frozen so this bitmap, created on the loading thread, can be used by lessons
                // built later on the UI thread.
                FreezeBitmapImage(defaultProfileIcon);

                List<Application> webApplications = null;

                // Get the latest application versions from the server
                if (!ZenneNo.Shared.Data.LauncherSettings.IsOfflineInstallation())
                {
                    webApplications = new List<Application>();

                    // When the server list fails to load, the thread ends here: no lessons are
                    // built and the progress counters never move, while the connection timer
                    // started below keeps ticking.
                    if (!ApplicationsHandler.LoadApplications())
                    {
                        return;
                    }

                    webApplications = ApplicationsHandler.Applications;
                }

                // Get the locally installed applications
                List<Application> localApplications = ZenneNo.Shared.Data.LauncherSettings.GetApplications();

                // Media lives under the machine-wide common application data folder rather than
                // per user.
                string publicData = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"Edify");
                data.m_baseMediaPath = Path.Combine(publicData, "LauncherMedia");

                if (!Directory.Exists(data.m_baseMediaPath))
                {
                    Directory.CreateDirectory(data.m_baseMediaPath);
                }

                // THIS IS PHASE 1 --> ONLY if local lessons are found do we see which are old and need an update
                if (localApplications != null && localApplications.Count > 0)
                {
                    // Compare it against the web versions
                    foreach (Application webApplication in webApplications)
                    {
                        // Phase 1 starts by assuming every server app needs installing or
                        // updating, then clears that for local matches. For example, local 1.2
                        // against server 1.3 keeps HasUpdate true; a blank server version takes
                        // the local version and sets HasUpdate false; a server app with no local
                        // match keeps HasUpdate true.
                        webApplication.HasUpdate = true;

                        // Find the equivalent web application and save the installed one in local application list (overwrite)
                        foreach (Application localApplication in localApplications)
                        {
                            if (localApplication.Id == webApplication.Id)
                            {
                                webApplication.IsInstalled = true;
                                localApplication.IsInstalled = true;

                                // The local executable path travels with the server entry;
                                // FindTeachingAppExecutable later reads it from the lesson's
                                // AppData.
                                webApplication.ExecutablePath = localApplication.ExecutablePath;

                                if (!string.IsNullOrWhiteSpace(webApplication.ReleaseVersion))
                                {
                                    webApplication.HasUpdate = localApplication.ReleaseVersion != webApplication.ReleaseVersion;
                                }
                                else
                                {
                                    webApplication.ReleaseVersion = localApplication.ReleaseVersion;
                                    webApplication.HasUpdate = false;
                                }
                                
                                // The teaching app's update flag is copied out separately so
                                // LessonCreatorHasUpdate can be bound without searching Lessons.
                                if (IsTeachingAppLesson(webApplication.Id))
                                {
                                    data.LessonCreatorHasUpdate = webApplication.HasUpdate;
                                }
                            }
                        }
                    }
                }

                // SET UP LESSONS
                else
                {
                    // If there are no locally installed applications, everything needs to be installed
                    foreach (Application webApplication in webApplications)
                    {
                        // With no local applications at all, every server app is marked as needing
                        // an update and none as installed.
                        webApplication.HasUpdate = true;
                    }
                }

                // Show the progress bar only now
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Initialize the loading indicators
                    data.TotalLessonsToSetup = webApplications.Count;
                    // Dispatcher.Invoke blocks until the UI thread has reset these, so counting
                    // starts from zero before CreateAndAddLessons queues any FinishImage or
                    // FinishLesson. Each app has five images, for example 8 apps give 40.
                    data.TotalImagesToSetup = data.TotalLessonsToSetup * 5;
                    data.TotalFinishedLessons = 0;
                    data.TotalFinishedImages = 0;
                    data.LoadingLessonsProgess = 0;

                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LoadingLessonsProgess"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LoadingLessonsProgessRadial"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("TotalLessonsToSetup"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("TotalFinishedLessons"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("TotalImagesToSetup"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("TotalFinishedImages"));
                });

                // THIS IS PHASE 2 --> PUT ALL LESSONS TOGETHER, IF PRESENT IN LOCAL APPLICATIONS LIST, ADD IT TO RIGHT SIDE, OTHERWISE ADD TO LEFT SIDE
                CreateAndAddLessons(data, webApplications, localApplications, defaultProfileIcon);
            });

            // The thread is started before the timer is created, so the timer runs even if loading
            // ends early.
            m_loadLessonsThread.Start();

            // A DispatcherTimer ticks on the dispatcher of the thread that creates it, here the
            // one running LoadData. It checks the connection every 5 seconds until FinishLesson or
            // CheckForInternetConnection stops it.
            m_InternetCheckTimer = new DispatcherTimer();
            m_InternetCheckTimer.Interval = TimeSpan.FromSeconds(5);
            m_InternetCheckTimer.Tick += CheckForInternetConnection;
            m_InternetCheckTimer.Start();
        }

        /// <summary>
        /// Rebuilds Lessons and LocalLessons from the merged lists. For each app it fetches five
        /// images, counts each one on the UI thread, then builds and adds the Lesson on the UI
        /// thread and counts it with FinishLesson.
        /// </summary>
        private static void CreateAndAddLessons(Data data, List<Application> webApplications, List<Application> localApplications, BitmapImage defaultProfileIcon)
        {
            try
            {
                data.m_Logger.Information($"{nameof(CreateAndAddLessons)} - Adding/Creating loaded lessons...");

                // Protection to prevent cloning when the apps are all up to date
                if (webApplications == null && localApplications == null)
                {
                    // Only both lists being null returns early; a null webApplications alone
                    // reaches Parallel.ForEach, which throws, and the outer catch logs it.
                    return;
                }
                
                ObservableCollection<Lesson> webLessons = data.Lessons;
                ObservableCollection<Lesson> localLessons = data.LocalLessons;
                
                // Cleared first so a second load doesn't add duplicates.
                webLessons.Clear();
                localLessons.Clear();
                
                // Parallel.ForEach is given an async lambda, so each iteration hands back at its
                // first await and the loop returns before images and lessons are done. The
                // remaining steps finish later, each app in its own order.
                Parallel.ForEach(webApplications, async app =>
                {
                    try 
                    {
                        // One media folder per app Id; CreateDirectory is skipped when it already
                        // exists.
                        string lessonMediaPath = Path.Combine(data.m_baseMediaPath, app.Id);
                        
                        if (!Directory.Exists(lessonMediaPath))
                        {
                            Directory.CreateDirectory(lessonMediaPath);
                        }
                        
                        // Work out our lesson specific media
                        string lessonBaseURL = $"{data.m_LessonMediaOnlineBaseURL}/{app.Id}";
                        
                        string iconUrl = $"{lessonBaseURL}/Icon.png";
                        string iconLocalPath = Path.Combine(lessonMediaPath, "Icon.png");
                        
                        // The code treats a null result as a missing image. Each image is frozen
                        // so it can cross from the worker thread to the UI thread.
                        BitmapImage iconImage = await ImageHelper.SetupImage(iconUrl, iconLocalPath);
                        FreezeBitmapImage(iconImage);

                        // The image is counted on the UI thread, and the await waits for that
                        // dispatcher operation. FinishImage throws once the count passes the
                        // total, and that is caught and logged here so the lesson still gets
                        // built.
                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    data.FinishImage();
                                }
                                catch (Exception e)
                                {
                                    data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR WHEN FINISHED AN IMAGE {e}");
                                }
                            }));
                            
                        string thumbnailUrl = $"{lessonBaseURL}/Thumbnail.png";
                        string thumbnailLocalPath = Path.Combine(lessonMediaPath, "Thumbnail.png");
                        
                        BitmapImage thumbnailImage = await ImageHelper.SetupImage(thumbnailUrl, thumbnailLocalPath);
                        FreezeBitmapImage(thumbnailImage);
                        
                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    data.FinishImage();
                                }
                                catch (Exception e)
                                {
                                    data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR WHEN FINISHED AN IMAGE {e}");
                                }
                            }));

                        string heroUrl = $"{lessonBaseURL}/Hero.png";
                        string heroLocalPath = Path.Combine(lessonMediaPath, "Hero.png");
                        
                        BitmapImage heroImage = await ImageHelper.SetupImage(heroUrl, heroLocalPath);
                        FreezeBitmapImage(heroImage);

                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    data.FinishImage();
                                }
                                catch (Exception e)
                                {
                                    data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR WHEN FINISHED AN IMAGE {e}");
                                }
                            }));
                            
                        string image2Url = $"{lessonBaseURL}/Image2.png";
                        string image2LocalPath = Path.Combine(lessonMediaPath, "Image2.png");

                        BitmapImage image2Image = await ImageHelper.SetupImage(image2Url, image2LocalPath);
                        FreezeBitmapImage(image2Image);
                        
                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    data.FinishImage();
                                }
                                catch (Exception e)
                                {
                                    data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR WHEN FINISHED AN IMAGE {e}");
                                }
                            }));

                        string image3Url = $"{lessonBaseURL}/Image3.png";
                        string image3LocalPath = Path.Combine(lessonMediaPath, "Image3.png");

                        BitmapImage image3Image = await ImageHelper.SetupImage(image3Url, image3LocalPath);
                        FreezeBitmapImage(image3Image);

                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    data.FinishImage();
                                }
                                catch (Exception e)
                                {
                                    data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR WHEN FINISHED AN IMAGE {e}");
                                }
                            }));

                        // The Lesson is built and added on the UI thread because Lessons and
                        // LocalLessons are bound collections.
                        await System.Windows.Application.Current.Dispatcher.BeginInvoke(
                            new Action(() =>
                            {
                                try
                                {
                                    // Construct the lesson and add it to our lesson
                                    Lesson lesson = new Lesson
                                    {
                                        Title = app.AppDisplayName,
                                        Strapline = app.Strapline,
                                        Description = app.Description,
                                        Synopsis = app.Synopsis,
                                        Benefits = app.Benefits,
                                        Acknowledgements = app.Acknowledgements,
                                        SpotlightDescription = app.SpotlightDescription,
                                        HasUpdate = app.HasUpdate,
                                        Icon = iconImage != null ? iconImage : defaultProfileIcon,
                                        Thumbnail = thumbnailImage != null ? thumbnailImage : null,
                                        IsUpdating = false,
                                        IsInstalled = app.IsInstalled,
                                        UpdateProgress = 0,
                                        ShouldShowAsLesson = !(app.Id == ContentLibraryAppId || app.Id == EdifyHubAppId),
                                        AppData = app
                                    };
                                    
                                    // Images are added in the order hero, Image2, Image3, skipping
                                    // any that failed; for example, a missing Image2 gives [hero,
                                    // Image3].
                                    if(heroImage != null)
                                    {
                                        lesson.Images.Add(heroImage);
                                    }
                                    
                                    if(image2Image != null)
                                    {
                                        lesson.Images.Add(image2Image);
                                    }
                                    
                                    if(image3Image != null)
                                    {
                                        lesson.Images.Add(image3Image);
                                    }

                                    // Init runs after Images is filled, so the lesson is
                                    // initialised with its final image list.
                                    lesson.Init();
                                    
                                    webLessons.Add(lesson);
                                    
                                    // If lesson is on local list add it to local Lessons        
                                    if (localApplications != null)
                                    {
                                        // A lesson joins LocalLessons when an entry with the same
                                        // Id exists locally, whatever its version.
                                        if (localApplications.Find(x => x.Id == lesson.AppData.Id) != null)
                                        {
                                            localLessons.Add(lesson);
                                        }
                                    }

                                    // IsInstalled comes from phase 1, which sets it when a local
                                    // entry with this Id exists, so the FirstOrDefault lookup
                                    // below finds that entry.
                                    if (lesson.IsInstalled && IsTeachingAppLesson(lesson))
                                    {
                                        data.LessonCreatorInstalled = true;

                                        Application lessonCreatorApp = localApplications.FirstOrDefault(x => x.Id == lesson.AppData.Id);

                                        data.LessonCreatorVersionNumber = lessonCreatorApp.ReleaseVersion;
                                    }

                                    data.m_Logger.Information($"{nameof(CreateAndAddLessons)} - Finished loading lesson {lesson.AppData.Id}");

                                    // Counted last so the progress bar only advances once the
                                    // lesson is actually in Lessons.
                                    data.FinishLesson();
                                }
                                catch (Exception e)
                                {
                                    data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR SETTING UP LESSONS {e}");
                                }
                            }));

                    }
                    catch (Exception e)
                    {
                        data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR SETTING UP LESSONS IMAGES {e}");
                    }
                });

                // Runs as soon as Parallel.ForEach returns, which can be before any lesson has
                // been added.
                EdifyAppLauncher.SearchForRunningEdifyApp(webApplications);
            }
            catch(Exception e)
            {
                data.m_Logger.Error($"{nameof(CreateAndAddLessons)} - ERROR SETTING UP LESSONS IMAGES {e}");
            }
        }

        /// <summary>
        /// A frozen bitmap is read-only and usable from any thread; null or unfreezable images are
        /// left as they are.
        /// </summary>
        private static void FreezeBitmapImage(BitmapImage image)
        {
            if (image != null && image.CanFreeze)
            {
                image.Freeze();
            }
        }
        
        public static bool IsTeachingAppLesson(Lesson lesson)
        {
            return IsTeachingAppLesson(lesson.AppData.Id);
        }

        /// <summary>
        /// Plain string equality on the Id; IsEdifyHubLesson and IsContentCreatorLesson below work
        /// the same way with their own ids.
        /// </summary>
        public static bool IsTeachingAppLesson(string id)
        {
            return id == EdifyAppId;
        }
        
        public bool IsAppTheLauncher(Lesson lesson)
        {
            return lesson.AppData.Id == EdifyHubAppId;
        }
        
        public static bool IsEdifyHubLesson(string id)
        {
            return id == EdifyHubAppId;
        }

        public static bool IsContentCreatorLesson(string id)
        {
            return id == ContentLibraryAppId;
        }

        /// <summary>
        /// Returns an empty string when the archive has no entry at the path. Otherwise it reads
        /// the whole entry as one JSON string value, for example an entry holding "abc" in quotes
        /// gives abc.
        /// </summary>
        public static string LoadJsonFromArchive(SessionArchive archive, string path)
        {
            string value = string.Empty;

            Stream stream;

            if ((stream = archive.GetFileStream(path)) != null)
            {
                using (StreamReader file = new StreamReader(stream))
                using (JsonTextReader reader = new JsonTextReader(file))
                {
                    JsonSerializer serializer = new JsonSerializer();

                    value = (string)serializer.Deserialize(file, typeof(string));
                }
            }

            return value;
        }

        /// <summary>
        /// Creates one media folder per app under Resources/LessonMedia two levels above the
        /// current directory, skipping the content library and hub apps.
        /// </summary>
        private static void CreateLessonMediaFoldersWithID(List<Application> applications)
        {
            foreach (Application application in applications)
            {
                if(application.Id == ContentLibraryAppId) continue;
                if(application.Id == EdifyHubAppId) continue;

                string lessonPath = Path.Combine(GetProjectDirectory(), "Resources", "LessonMedia", application.Id);

                if (!Directory.Exists(lessonPath))
                {
                    Directory.CreateDirectory(lessonPath);
                }
            }
        }
        
        /// <summary>
        /// Clears the list of projects that are available for download.
        /// </summary>
        public void ClearDownloadableProjects()
        {
            // Raises the shared-list names so views drop the cleared entries.
            DownloadableProjects.Clear();
            
            Instance.SharedChanged();
        }
        
        /// <summary>
        /// Adds a project to the list of projects that are available for download.
        /// </summary>
        /// <param name="project"></param>
        public void MarkProjectAsDownloadable(Project project)
        {
            // A project already in the list by reference, or one whose share id already waits in
            // ProjectsQueued, is ignored.
            if(DownloadableProjects.Contains(project))
            {
                return;
            }
            
            if(ProjectsQueued.Where(x => x.Info.ShareID == project.Info.ShareID).FirstOrDefault() != null)
            {
                return;
            }
            
            DownloadableProjects.Add(project);
            
            Instance.SharedChanged();
        }
        
        /// <summary>
        /// Removes a project from the list of projects that are available for download.
        /// </summary>
        /// <param name="project"></param>
        public void RemoveProjectAsDownloadable(Project project)
        {
            DownloadableProjects.Remove(project);
            
            Instance.SharedChanged();
        }

        /// <summary>
        /// Starts a shared-project download, or queues it if one is already running. Without a
        /// project, it creates a placeholder that has only the share id, the title "Downloading"
        /// and Organisation scope, and is marked not locally available, so it appears in
        /// SharedProjects at once.
        /// </summary>
        public void DownloadProject(string shareId, Project projectToDownload = null)
        {
            Project project = projectToDownload ?? new Project
            {
                Info = new SessionInfo
                {
                    Title = $"Downloading",
                    CreationDate = DateTime.UtcNow.ToString(),
                    ShareID = shareId,
                    ShareScope = LessonShareScope.Organisation,
                },
                IsLocallyAvailable = false
            };

            // Only one download runs at a time: while ProjectsDownloading has an entry, new
            // requests wait in ProjectsQueued.
            if(IsProjectDownloading)
            {
                project.IsDownloadQueued = true;
                ProjectsQueued.Add(project);
            }
            else
            {                
                ProjectsDownloading.Add(project);

                // The returned task isn't awaited here. MarkProjectProcessDone takes the project
                // out of ProjectsDownloading and starts the next one in the queue.
                project.DownloadAsync(shareId);
            }

            SharedChanged();
        }

        public void RemoveFromQueue(Project project)
        {
            ProjectsQueued.Remove(project);
        }

        /// <summary>
        /// Async void, so the caller gets control back at the first await; the removal from
        /// ProjectsDownloading and the next download happen after CheckProjectCreated completes.
        /// </summary>
        public async void MarkProjectProcessDone(Project project, bool success)
        {
            if(success)
            {
                if(!string.IsNullOrWhiteSpace(project.Info.ShareID))
                {
                    // The archive is expected at {sessions folder}/{ShareID}.edify, for example
                    // share id abc gives abc.edify.
                    string localShareProjectArchivePath = Path.Combine(m_SessionsFolderPath, project.Info.ShareID + ".edify");
                    
                    // On the MyLibrary page this step is skipped and the project isn't added here.
                    if(PagesManager.Instance.CurrentPage != PageType.MyLibrary)
                    {
                        await CheckProjectCreated(localShareProjectArchivePath);
                    }
                }

                // Removed before DownloadNextOnQueue so IsProjectDownloading is false and the next
                // project starts at once instead of going back into the queue.
                ProjectsDownloading.Remove(project);

                DownloadNextOnQueue();
                
                EventsHandler.EventSyncRequested();
            }
            else
            {
                ProjectsDownloading.Remove(project);

                // A failed download of a downloadable project is offered for download again.
                if(project.IsDownloadableProject)
                {
                    MarkProjectAsDownloadable(project);
                }

                DownloadNextOnQueue();
            }
        }

        /// <summary>
        /// Takes the oldest queued project and starts it through DownloadProject, which starts it
        /// at once because ProjectsDownloading has just been emptied by the caller.
        /// </summary>
        private void DownloadNextOnQueue()
        {
            if(ProjectsQueued.Count == 0)
            {
                return;
            }

            Project project = ProjectsQueued[0];
            ProjectsQueued.RemoveAt(0);
            project.IsDownloadQueued = false;
            DownloadProject(project.Info.ShareID, project);
        }

        public bool ProjectOfShareIdExists(string shareId)
        {
            foreach(Project project in Projects)
            {
                // Null or empty share ids never match, so an empty shareId always gives false.
                if (!string.IsNullOrEmpty(project.Info.ShareID) && project.Info.ShareID == shareId)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Exact, case-sensitive path comparison. When nothing matches, the whole project list is
        /// reloaded and false is returned, so the caller does nothing further.
        /// </summary>
        private bool TryGetProjectByFullPath(string fullPath, out Project project)
        {
            try
            {
                project = Projects
                    .FirstOrDefault(x => x.FilePath == fullPath);

                if (project == null)
                {
                    RefreshProjects(true);

                    return false;
                }
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(TryGetProjectByFullPath)} - Error getting project by path: {e}");
                
                project = null;
                return false;
            }

            return true;
        }

        public async Task CheckProjectCreated(string fullPath)
        {
            try
            {
                // A path already in Projects triggers a full reload instead of a duplicate entry.
                if (Projects.FirstOrDefault(x => x.FilePath == fullPath) != null)
                {
                    RefreshProjects(true);

                    return;
                }
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(CheckProjectCreated)} - Error creating project at path: {e}");
                
                return;
            }
            
            Project project = new Project
            {
                Info = new SessionInfo(),
                NumAttachments = 0,
                FilePath = fullPath,
                IsLocallyAvailable = true
            };

            project.Init();

            // Added before parsing so the project shows at once; it is removed again if the
            // archive fails to parse.
            Projects.Add(project);

            SyncProjectsVisibility();

            bool success = await project.ParseArchive();

            if (!success)
            {
                Projects.Remove(project);

                SyncProjectsVisibility();

                return;
            }

            // Async request the thumbnail
            m_EnvironmentThumbnailData.RequestThumbnail(project.DefaultEnvironmentName, thumbnail =>
            {
                // An exception here, for example from freezing a null thumbnail, is logged and the
                // project keeps its old thumbnail.
                try
                {
                    thumbnail.Freeze();
                    project.Thumbnail = thumbnail;
                    // Raised on Data with the name Thumbnail rather than on the project.
                    PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Thumbnail"));
                }
                catch (Exception e)
                {
                    m_Logger.Error($"{nameof(CheckProjectCreated)} - Thumbnail access error {e}");
                }
            });
            
            SyncProjectsVisibility();
        }

        public void CheckProjectDeleted(string fullPath)
        {
            // A missing project triggers a reload inside TryGetProjectByFullPath, so nothing more
            // is needed here.
            if (!TryGetProjectByFullPath(fullPath, out Project project)) return;

            Projects.Remove(project);

            SyncProjectsVisibility();
        }

        public void CheckProjectRenamed(string oldFullPath, string newFullPath)
        {
            if (!TryGetProjectByFullPath(oldFullPath, out Project project)) return;

            // Only the path changes; the parsed contents stay as they were.
            project.FilePath = newFullPath;

            SyncProjectsVisibility();
        }

        #region Data Utilities

        /// <summary>
        /// Lists archives quickly on the calling thread, which is the UI thread when called from
        /// RefreshProjects, then parses them one by one on a background thread. Progress,
        /// thumbnails and the loading flag are pushed back through the dispatcher.
        /// </summary>
        public static void LoadProjects(Data data)
        {
            data.m_Logger.Information($"{nameof(LoadProjects)} - Loading projects...");

            data.Projects.Clear();

            // A missing folder is created and the method returns with Projects empty and no parse
            // pass, so IsProjectsLoading isn't touched.
            if (!Directory.Exists(m_SessionsFolderPath))
            {
                Directory.CreateDirectory(m_SessionsFolderPath);

                return;
            }

            DirectoryInfo directory = new DirectoryInfo(m_SessionsFolderPath);

            FileInfo[] archives = directory.GetFiles($"*.{SessionArchive.Extension}");
            
            for (int i = 0; i < archives.Length; i++) 
            {
                FileInfo archive = archives[i];
                
                // Skip if we are already parsing this file. Will only happen on fresh sync. 
                // The game files sync before the sync project unZip. Error would be thrown as 
                // the FileWatcher would try to load the project before it was fully unZipped.
                Project currentlyProcessedProject = data.CurrentlyProcessedProjects.FirstOrDefault(p => p.FilePath == archive.FullName);
                // A project already being worked on is added as the same instance, not re-created
                // from the file.
                if (currentlyProcessedProject != null)
                {
                    data.Projects.Add(currentlyProcessedProject);
                }
                else
                {
                    // A fresh entry shows the file name and its UTC creation time until parsing
                    // fills in its details.
                    Project project = new Project
                    {
                        Info = new SessionInfo { Title = archive.Name, CreationDate = archive.CreationTime.ToUniversalTime().ToString() },
                        Thumbnail = new BitmapImage(),
                        NumAttachments = 0,
                        FilePath = archive.FullName,
                        IsLocallyAvailable = true
                    };
                
                    project.Init();
                
                    data.Projects.Add(project);
                }
            }

            data.Projects.Sort();

            // Corrupt archives are collected during the pass and removed after it, so the index
            // loop over Projects isn't disturbed.
            List<Project> corruptedProjectsToRemove = new List<Project>();

            // Kick off background processes
            Thread backgroundThread = new Thread(async () =>
            {
                // Background so the parse pass doesn't keep the process alive; the async lambda
                // runs as async void on this thread until its first await.
                Thread.CurrentThread.IsBackground = true;

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    Instance.IsProjectsLoading = true;
                    Instance.ProjectsLoading(true);

                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("IsProjectsLoading"));
                });

                // Watcher events are switched off for the whole pass and turned back on only after
                // the loop.
                data.EdifyFileSystemWatcher.DisableRaisingEvents();
                
                for (int i = 0; i < data.Projects.Count; i++)
                {
                    Project project = data.Projects[i];
                    
                    // Check if for some reason this project is in use by the Lesson Creator. If it is just wait.
                    while (EdifyAppLauncher.IsAppRunning){ }
                    
                    // Before each archive the thread spins without sleeping while
                    // EdifyAppLauncher.IsAppRunning is true.
                    bool success = await project.ParseArchive();

                    // May have closed so just stop here. We are shutting down.
                    if (System.Windows.Application.Current == null)
                    {
                        // After shutdown, Application.Current is null; returning here leaves the
                        // watcher disabled and IsProjectsLoading set.
                        return;
                    }
                    
                    if (!success)
                    {
                        corruptedProjectsToRemove.Add(project);
                    }
                    else
                    {
                        // The thumbnail arrives through the callback; it is frozen, then assigned
                        // on the UI thread.
                        ms_Instance.m_EnvironmentThumbnailData.RequestThumbnail(project.DefaultEnvironmentName, thumbnail => 
                        {
                            try
                            {
                                thumbnail.Freeze();

                                System.Windows.Application.Current.Dispatcher.Invoke(() => project.Thumbnail = thumbnail);
                            }
                            catch (Exception e)
                            {
                                data.m_Logger.Error($"{nameof(LoadProjects)} - Thumbnail access error {e}");
                            }
                        });
                        // Raised straight after the request, which can be before the callback has
                        // assigned the thumbnail.
                        ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Thumbnail"));
                        
                        System.Windows.Application.Current.Dispatcher.Invoke(() =>
                        {                  
                            // Update progress
                            ms_Instance.LessonsLoadingProgressValue = (int) (((i + 1) / (float) data.Projects.Count) * 100);
                            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonsLoadingProgressValue"));
                            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("VisibleProjects"));
                            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("AreNoProjects"));
                        });
                    }
                }

                data.EdifyFileSystemWatcher.EnableRaisingEvents();

                if (corruptedProjectsToRemove.Count > 0)
                {
                    foreach (Project projectToRemove in corruptedProjectsToRemove)
                    {
                        data.Projects.Remove(projectToRemove);
                    }

                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("VisibleProjects"));
                }

                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // Loading ends on the UI thread with the flag cleared, the ProjectsLoading
                    // event raised with false, and the list names raised so bindings refresh.
                    ms_Instance.IsProjectsLoading = false;
                    ms_Instance.ProjectsLoading(false);

                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("IsProjectsLoading"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("VisibleProjects"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("AreNoProjects"));
                    ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowExemplarProjectsMessage"));

                    ms_Instance.SharedChanged();
                });
            });

            backgroundThread.Start();
        }

        #endregion
        
        #region Listener Wrappers
        
        /// <summary>
        /// Raises every project-list and message name in one go and then ProjectsRefreshed; call it
        /// after changing Projects directly.
        /// </summary>
        public void SyncProjectsVisibility()
        {
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("VisibleProjects"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("SharedProjects"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("PublicSharedProjects"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("OrganisationSharedProjects"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("AreNoProjects"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowExemplarProjectsMessage"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowNoOrganisationSharedMessage"));
            ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowNoPublicSharedMessage"));
            
            ms_Instance.ProjectsRefreshed();
        }

        /// <summary>
        /// Async void: checks the access token, refreshes it, then starts the teaching app's
        /// executable with the token and, if asked, a new-project flag.
        /// </summary>
        private async void LaunchLessonCreator(bool openNewProject = false)
        {
            // Check if the access token is expired, and if it is try and refresh the token
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
            {
                // A false result from the expiry check stops the launch; nothing is shown here.
                return;
            }
            
            // The refresh is awaited before AccessToken is read below.
            await Auth0Handler.Instance.RefreshAccessToken(true);
            
            m_Logger.Information($"{nameof(LaunchLessonCreator)} - Run Lesson Creator");

            // An empty string when no teaching app lesson exists.
            string executable = FindTeachingAppExecutable();
            // Arguments are built as plain text, for example a token and a new project give "/jwt
            // {token} /new", and no token with a new project gives "/new".
            string args = "";
            
            if (!string.IsNullOrEmpty(Data.Instance.AccessToken))
            {
                args += "/jwt " + Data.Instance.AccessToken + " ";
            }
            
            if (openNewProject)
            {
                args += "/new";
            }
            
            EdifyAppLauncher.Run(executable, args);
        }
        
        private void Platform_ProfilePhotoDownloadCompletedHandler(object sender, EventArgs e)
        {
            // Called by BitmapImage.DownloadCompleted, or directly by SetProfilePhotoAndInitials
            // when no download is pending.
            Platform_ShowPhoto = true;
            
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_ShowPhoto"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_Photo"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_ShowInitials"));
        }

        private static void CheckForInternetConnection(object sender, EventArgs e)
        {
            // Runs on each timer tick while lessons load. On a lost connection it aborts the
            // loading thread, stops the timer and shows a popup whose confirm and cancel commands
            // both exit the app.
            if (!ZenneNo.Shared.UrlHelper.IsConnectedToInternet())
            {
                if (m_loadLessonsThread != null)
                {
                    m_loadLessonsThread.Abort();
                }

                m_InternetCheckTimer.Stop();

                ms_Instance.ShowPopup("No internet connection!\nPlease check your internet connection and try again.", ms_Instance.ExitAppCommand, ms_Instance.ExitAppCommand);

                ms_Instance.m_Logger.Error($"{nameof(CheckForInternetConnection)} - No internet connection!");
            }
        }
        
        /// <summary>
        /// Static so lesson and update code can call it without an instance; it does nothing before
        /// ms_Instance is assigned, and it also requests a library screen reset.
        /// </summary>
        public static void UpdatesChanged()
        {
            if (ms_Instance != null)
            {
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Updates"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("NumUpdates"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Installed"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("InstalledWithoutLessonCreator"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonCreatorInstalled"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonCreatorNotInstalled"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonCreatorHasUpdate"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowExemplarProjectsMessage"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowExemplarLessonsMessage"));
                ms_Instance.RequestLibraryScreenReset();
            }
        }
        /// <summary>
        /// Like UpdatesChanged but also raises the new-lesson counts; with the Lesson Creator
        /// installed it raises the shared-project names too.
        /// </summary>
        public static void InstalledChanged()
        {
            if (ms_Instance != null)
            {
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Installed"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("InstalledWithoutLessonCreator"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("HasNewLessons"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("NumNewLessons"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowExemplarLessonsMessage"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonCreatorInstalled"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonCreatorNotInstalled"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LessonCreatorHasUpdate"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowExemplarProjectsMessage"));
                ms_Instance.RequestLibraryScreenReset();
                
                // If the teacher app is installed, re-show the shared projects
                if (ms_Instance.LessonCreatorInstalled)
                {
                    ms_Instance.SharedChanged();
                }
            }
        }
        
        /// <summary>
        /// Raises the names of the project lists and empty-state messages that depend on
        /// DownloadableProjects and the queues.
        /// </summary>
        public void SharedChanged()
        {
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("VisibleProjects"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("SharedProjects"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("OrganisationSharedProjects"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("PublicSharedProjects"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowNoOrganisationSharedMessage"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowNoPublicSharedMessage"));
        }

        #endregion
        
            #region Sort Order
            /// <summary>
            /// Merges local, downloading and queued projects, plus downloadable ones when
            /// includeRemoteProjects is true, then orders them by SortByProjectsIndex.
            /// </summary>
            public IEnumerable<Project> GetAllSortedProjects(bool includeRemoteProjects)
            {
                IEnumerable<Project> sortedProjects = Projects;

                // Concat the downloading ones at the front
                if (ProjectsDownloading.Count > 0 || DownloadableProjects.Count > 0 || ProjectsQueued.Count > 0)
                {
                    // A new list is built only when a download or downloadable entry exists;
                    // otherwise Projects is used as is.
                    List<Project> finalDownloadedProjects = new List<Project>(Projects);
                    finalDownloadedProjects.AddRange(ProjectsDownloading);
                    finalDownloadedProjects.AddRange(ProjectsQueued);

                    if(includeRemoteProjects)
                    {
                        foreach(Project project in DownloadableProjects)
                        {
                            // A downloadable project is skipped when the same instance or any
                            // project with its share id is already present, so a downloaded copy
                            // hides its remote entry.
                            if(!finalDownloadedProjects.Contains(project) && finalDownloadedProjects.Where(x => x.Info.ShareID == project.Info.ShareID).FirstOrDefault() == null)
                            {
                                finalDownloadedProjects.Add(project);
                            }
                        }
                    }

                    sortedProjects = finalDownloadedProjects;
                }

                switch (SortByProjectsIndex)
                {
                    case 0:
                        // The filter tests LessonCreatorInstalled rather than the project, so
                        // every list is empty while the Lesson Creator isn't installed; the test
                        // runs when the result is enumerated.
                        return sortedProjects.Where(l => LessonCreatorInstalled).OrderBy(l => l.Info.Title);
                    case 1:
                        return sortedProjects.Where(l => LessonCreatorInstalled).OrderByDescending(l => l.Info.Title);
                    case 2:
                        // CreationDate holds text built with DateTime.ToString, so these two
                        // orders compare strings.
                        return sortedProjects.Where(l => LessonCreatorInstalled).OrderByDescending(l => l.Info.CreationDate);
                    case 3:
                        return sortedProjects.Where(l => LessonCreatorInstalled).OrderBy(l => l.Info.CreationDate);
                    default:
                        return sortedProjects.Where(l => LessonCreatorInstalled).OrderBy(l => l.Info.Title);
                }
            }
        
            /// <summary>
            /// Returns the installed lessons without the Lesson Creator, in the selected sort order.
            /// </summary>
            /// <returns><see cref="Lesson"/>IEnumerable Lesson List</returns>
            public IEnumerable<Lesson> GetSortedLessonsWithoutCreator()
            {
                switch (SortByProjectsIndex)
                {
                    case 0:
                        return Lessons.Where(l => !IsTeachingAppLesson(l) && l.IsInstalled && l.ShouldShowAsLesson).OrderBy(l => l.AppData.SortPriority).ThenBy(l => l.Title);
                    case 1:
                        return Lessons.Where(l => !IsTeachingAppLesson(l) && l.IsInstalled && l.ShouldShowAsLesson).OrderBy(l => l.AppData.SortPriority).ThenByDescending(l => l.Title);
                    case 2:
                        // Sort priority always comes first; the date order only breaks ties,
                        // newest AppCreatedOnUTC first in case 2.
                        return Lessons.Where(l => !IsTeachingAppLesson(l) && l.IsInstalled && l.ShouldShowAsLesson).OrderBy(l => l.AppData.SortPriority).ThenByDescending(l => l.AppData.AppCreatedOnUTC);
                    case 3:
                        return Lessons.Where(l => !IsTeachingAppLesson(l) && l.IsInstalled && l.ShouldShowAsLesson).OrderBy(l => l.AppData.SortPriority).ThenBy(l => l.AppData.AppCreatedOnUTC);
                    default:
                        return Lessons.Where(l => !IsTeachingAppLesson(l) && l.IsInstalled && l.ShouldShowAsLesson).OrderBy(l => l.AppData.SortPriority).ThenBy(l => l.Title);
                }
            }

        /// <summary>
        /// Call after changing SortByProjectsIndex so project and lesson lists are read again in
        /// the new order.
        /// </summary>
        public static void ProjectsOrdered()
        {
            if(ms_Instance != null)
            {
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("VisibleProjects"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("SharedProjects"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("OrganisationSharedProjects"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("PublicSharedProjects"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("InstalledWithoutLessonCreator"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowNoOrganisationSharedMessage"));
                ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("ShowNoPublicSharedMessage"));
            }
        }
        #endregion
        
        #region Global Display Requests
        
        public void DisplayLessonInfo(Lesson lesson, bool canGoBack = true)
        {
            if(ms_Instance != null)
            {
                ms_Instance.LessonInfoDisplayRequested(lesson, canGoBack);
            }
        }

        public void DisplayEdifyTeacherLessonInfo()
        {
            if(ms_Instance != null)
            {
                // Looks up the teaching app lesson; nothing is shown when it isn't in Lessons, and
                // the panel opens without a back option.
                Lesson lesson = ms_Instance.FindLessonCreatorLesson();

                if(lesson != null)
                {
                    DisplayLessonInfo(lesson, canGoBack: false);
                }
            }
        }

        public void GoToEdifyTeacherTabFromHome_Invoke()
        {
            if(ms_Instance != null)
            {
                ms_Instance.GoToEdifyTeacherTabFromHome();
            }
        }
        
        public void HideLessonInfo(Lesson lesson)
        {
            if(ms_Instance != null)
            {
                ms_Instance.LessonInfoHideRequested(lesson);
            }
        }

        public void RequestLibraryScreenReset()
        {
            if(ms_Instance != null)
            {
                ms_Instance.LibraryUpdateRequested();
            }
        }
        
        #endregion

        /// <summary>
        /// Rebuilds install state from the locally registered applications. Each lesson starts
        /// uninstalled and is marked installed on an Id match, and the Lesson Creator flags are set
        /// from the teaching app lesson.
        /// </summary>
        public void RescanInstalled()
        {
            m_Logger.Information($"{nameof(RescanInstalled)} - Rescanning installed lessons...");

            bool localInstalled = false;
            
            List<Application> applications = ZenneNo.Shared.Data.LauncherSettings.GetApplications();

            foreach (Lesson packageGroup in Lessons)
            {
                // Lessons being deleted keep their current state and are not matched.
                if (packageGroup.IsDeleting)
                {
                    continue;
                }

                packageGroup.IsInstalled = false;

                foreach (Application application in applications)
                {
                    if (packageGroup.AppData.Id == application.Id)
                    {
                        // Server fields are copied onto the local entry before it replaces
                        // AppData, so the lesson keeps the server's download URL, version and
                        // priority but takes the local entry's other fields, such as
                        // ExecutablePath.
                        application.DownloadURL = packageGroup.AppData.DownloadURL;
                        application.ReleaseVersion = packageGroup.AppData.ReleaseVersion;
                        application.SortPriority = packageGroup.AppData.SortPriority;
                        packageGroup.AppData = application;

                        packageGroup.IsInstalled = true;

                        if (IsTeachingAppLesson(packageGroup))
                        {
                            localInstalled = true;
                        
                            LessonCreatorHasUpdate = packageGroup.HasUpdate;
                            // Read from AppData after the copy, so it is the version the lesson
                            // already held, not the local entry's own version.
                            LessonCreatorVersionNumber = packageGroup.AppData.ReleaseVersion;
                        }
                    }
                }
            }

            // False when no local entry matched the teaching app in this pass.
            LessonCreatorInstalled = localInstalled;

            UpdatesChanged();
            InstalledChanged();
        }
        
        public string FindTeachingAppExecutable()
        {
            // When several lessons match, the last one wins; an empty string comes back when none
            // matches.
            string ret = "";
            foreach (Lesson lesson in Lessons)
            {
                if (lesson.AppData.Id == EdifyAppId)
                {
                    ret = lesson.AppData.ExecutablePath;
                }
            }

            return ret;
        }

        public Lesson FindLessonCreatorLesson()
        {
            // Find the LC app
            foreach (Lesson lesson in Lessons)
            {
                // Returns the first lesson with the teaching app Id, or null.
                if (lesson.AppData.Id == EdifyAppId)
                {
                    return lesson;
                }
            }

            return null;
        }
        
        public Lesson GetLessonWithHighestPriority()
        {
            // Order all the lessons and if necessary get the highest
            Lesson lessonWithHighestPriority = Lessons
                .Where(l => l.ShouldShowAsLesson)
                .OrderBy(l => l.AppData.SortPriority)
                .ToArray()[0];

            // The lowest SortPriority value counts as highest priority; with no lesson shown as a
            // lesson, the [0] index throws IndexOutOfRangeException.
            return lessonWithHighestPriority;
        }
        
        public void RefreshProjects(bool requestLibraryScreenReset = true)
        {
            m_Logger.Information($"{nameof(RefreshProjects)} - Refreshing projects...");
            
            // Dispatcher.Invoke is synchronous and runs inline when already on the UI thread, so
            // LoadProjects has listed the archives before this method returns, while parsing goes
            // on in the background.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                LoadProjects(this);

                if (ms_Instance != null)
                {
                    // Either a full library reset or just the ProjectsRefreshed event, chosen by
                    // the caller.
                    if (requestLibraryScreenReset)
                    {
                        ms_Instance.RequestLibraryScreenReset();
                    }
                    else
                    {
                        ms_Instance.ProjectsRefreshed();
                    }
                }
            });
        }
        
        public void RefreshHomePage()
        {
            // Cleared at once; the new sections arrive later from the async fetch.
            HomePageSections.Clear();
            
            GetHomePageMedia();
        }
        
        public async void GetHomePageMedia()
        {
            try
            {
                // Only IOException is caught here; any other failure from the fetch escapes this
                // async void method.
                List<HomePageStorageData> HomePageData = await ZenneNo.Shared.Utilities.WebApi.GetHomePageMedia();

                if (HomePageData == null || HomePageData.Count == 0)
                {
                    return;
                }
                else
                {
                    foreach (HomePageStorageData data in HomePageData)
                    {
                        if (data == null)
                        {
                            continue;
                        }

                        if (data.sectionUrls == null || data.sectionUrls.Count == 0)
                        {
                            continue;
                        }

                        foreach (string dataURL in data.sectionUrls)
                        {
                            // Section URLs are fetched one after another, so sections are added in
                            // listed order.
                            await GetHomepageSectionData(dataURL);
                        }
                    }
                }
            }
            catch (IOException e)
            {
                m_Logger.Error($"{nameof(GetHomePageMedia)} - Could not read the json file : {e}");
            }
        }

        private async Task GetHomepageSectionData(string url)
        {
            try
            {
                // Each section's cards are copied into local SectionCardData objects before the
                // section joins HomePageSections.
                List<Shared.HomePageSectionData> HomePageSectionsData = await ZenneNo.Shared.Utilities.WebApi.GetHomePageSectionData(url);

                if (HomePageSectionsData == null || HomePageSectionsData.Count == 0)
                {
                    return;
                }
                else
                {
                    foreach (Shared.HomePageSectionData sectionData in HomePageSectionsData)
                    {
                        if (sectionData == null)
                        {
                            continue;
                        }

                        ObservableCollection<SectionCardData> cardsList = new ObservableCollection<SectionCardData>();

                        foreach (Shared.SectionCardData cardData in sectionData.Cards)
                        {
                            cardsList.Add(new SectionCardData
                            {
                                Title = cardData.Title,
                                Summary = cardData.Summary,
                                URL = cardData.URL,
                                ThumbnailURL = cardData.ThumbnailURL
                            });
                        }

                        HomePageSections.Add(new HomePageSectionData { Title = sectionData.Title, Cards = cardsList });
                    }
                }
            }
            catch (IOException e)
            {
                m_Logger.Error($"{nameof(GetHomepageSectionData)} - Could not read the json file : {e}");
            }
        }

        #region Commands

        public void OpenLessonCreator(object param)
        {
            LaunchLessonCreator();
        }

        public void CreateNewProject(object param)
        {
            LaunchLessonCreator(true);
        }

        public bool CanOpenLessonCreator(object param)
        {
            // Reads the singleton, not this instance, when the command asks whether it may run.
            return Instance.LessonCreatorInstalled;
        }

        public void ShowPopup(string description, ICommand buttonCommand, ICommand cancelCommand)
        {
            // Raises PopupRequest; the subscribing view shows the popup and binds the two commands
            // to its buttons.
            PopupRequest(description, buttonCommand, cancelCommand);
        }

        public void ShowPopup(string description, ICommand buttonCommand = null)
        {
            PopupRequestOneButton(description, buttonCommand);
        }
        public void ShowRetryPopup(string description, ICommand buttonCommand, ICommand cancelCommand)
        {
            PopupRequestRetry(description, buttonCommand, cancelCommand);
        }

        public void ShowPopupCustomConfirmation(string description, string confirmationText, ICommand buttonCommand, ICommand cancelCommand = null)
        {
            PopupRequestCustomConfirmation(description, confirmationText, buttonCommand, cancelCommand);
        }

        public void ShowPopupCustomConfirmationAndTitle(string title, string description, string confirmationText, ICommand buttonCommand, ICommand cancelCommand = null)
        {
            PopupRequestCustomConfirmationAndTitle(title, description, confirmationText, buttonCommand, cancelCommand);
        }

        public void HidePopup()
        {
            PopupHideRequest();
        }

        public void ShowEventParticipantsPopup(string[] unregisteredUsers, string[] accessDeniedAccounts, ICommand buttonCommand)
        {
            EventParticipantsPopupRequest(unregisteredUsers, accessDeniedAccounts, buttonCommand);
        }
        public void HideEventParticipantsPopup()
        {
            EventParticipantsPopupHideRequest();
        }

        /// <summary>
        /// Shuts down the whole WPF application, whichever window is open.
        /// </summary>
        public void ExitApp(object obj = null)
        {
            m_Logger.Information($"{nameof(ExitApp)} - Launcher Exiting...");
            
            System.Windows.Application.Current.Shutdown();
        }

        #endregion

        #region Backend related logic

        /// <summary>
        /// Returns bool indicating whether the current installation is online one which uses
        /// login feature, and claims are successfully parsed and used to set the licence and account properties.
        /// It sets the licence and account info which are used throughout the app.
        /// </summary>
        public async Task<bool> SetAccountAndLicenceUsingClaimsAsync(ClaimsPrincipal claims)
        {
            try
            {
                m_Logger.Information($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - Setting account and licence using claims...");

                // Check if online installation (if the tokens are setup, it means user already logged in at that point)
                if (!IsOnlineInstallation)
                {
                    // An offline installation has no sign-in, so nothing is set.
                    m_Logger.Warning($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - Using offline version");
                    return false;
                }

                // Check if claims are present
                if (claims == null)
                {
                    m_Logger.Warning($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - Claims are null");
                    return false;
                }

                // Try and parse licence information from our claims to ensure everything has flowed okay.
                var licenceExpiry = claims.FindFirst(Shared.Data.EdifyClaimTypes.LicenceExpiry).Value;
                // FindFirst returns null for a missing claim, so .Value throws and the catch
                // returns false. bool.Parse accepts only True or False, ignoring case and
                // surrounding spaces, and throws on other text.
                var licenceType = claims.FindFirst(Shared.Data.EdifyClaimTypes.LicenceType).Value;

                var expired = bool.Parse(claims.FindFirst(Shared.Data.EdifyClaimTypes.LicenceExpired).Value);
                var suspended = bool.Parse(claims.FindFirst(Shared.Data.EdifyClaimTypes.Suspended).Value);
                var archived = bool.Parse(claims.FindFirst(Shared.Data.EdifyClaimTypes.Archived).Value);

                // Assigned before the activity check and reset to null below when inactive, so
                // IsLicenced and LicenceType read as unlicensed.
                LicenceInfo = new LicenceInfo
                {
                    ExpiryDate = licenceExpiry,
                    LicenceType = licenceType,

                    LicenceExpired = expired,
                    Suspended = suspended,
                    Archived = archived
                };

                if (!LicenceInfo.IsActive)
                {
                    LicenceInfo = null;

                    m_Logger.Warning($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - Licence isn't active");

                    return false;
                }

                string accountId = claims.FindFirst(Shared.Data.EdifyClaimTypes.AccountId).Value;
                string firstName = claims.FindFirst(Shared.Data.EdifyClaimTypes.FirstName).Value;
                string lastName = claims.FindFirst(Shared.Data.EdifyClaimTypes.LastName).Value;
                string email = claims.FindFirst(Shared.Data.EdifyClaimTypes.Email).Value;
                // The organisation claim must still exist; whitespace-only text becomes an empty
                // string.
                string organisationName = string.IsNullOrWhiteSpace(claims.FindFirst(Shared.Data.EdifyClaimTypes.OrganisationName).Value)
                                              ? string.Empty
                                              : claims.FindFirst(Shared.Data.EdifyClaimTypes.OrganisationName).Value;
                
                PlatformUser = new PlatformUser
                {
                    id = accountId,
                    firstName = firstName,
                    lastName = lastName,
                    email = email,
                    organisationName = organisationName
                };

                // Uses AccessToken, so SetTokenData must have run first. PlatformUser stays
                // assigned if this or the policy check fails, while no policies are stored.
                GetAccountResponse getAccountResponse = await m_UsersAPI.GetAccountAsync(AccessToken);

                if(!getAccountResponse.Success)
                {
                    m_Logger.Error($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - GetAccount response isn't successful {getAccountResponse.Message}");
                    return false;
                }
                
                // Null when the account has no profile picture, which leaves initials showing.
                PlatformUser.photo = getAccountResponse.Data?.ProfilePictureUrl?.AbsoluteUri;
                
                if(getAccountResponse.Data?.Licence?.Policies == null)
                {
                    m_Logger.Error($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - Policies in Data->Licence via GetAccount response is null");
                    return false;
                }
                
                // Grab all the policies for the account
                LicenceInfo.Policies = getAccountResponse.Data?.Licence?.Policies;

                m_Logger.Information($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - Account and license are set");
                
                // Raises the licence names and sets photo and initials, only after a fully
                // successful pass.
                OnAccountAndLicenceSet();

                return true;
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(SetAccountAndLicenceUsingClaimsAsync)} - {e}");
                return false;
            }
        }
        
        #region Used by launcher

        private void OnAccountAndLicenceSet()
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenceType)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(LicenceExpiryDate)));
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsLicenced)));
            // Raises VisibleProjects as well as the licence names.
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(VisibleProjects)));
        
            SetProfilePhotoAndInitials();
        }
        
        /// <summary>
        /// Sets the profile picture and Initials based on the information available in PlatformUser.
        /// </summary>
        private void SetProfilePhotoAndInitials()
        {
            try
            {
                m_Logger.Information($"{nameof(SetProfilePhotoAndInitials)} - Setting up the user profile and photo");
                
                // The greeting's translation arguments become the user's first name.
                Greeting.Args = new[] { PlatformUser.firstName };

                Platform_ShowPhoto = false;
                Platform_Initials = PlatformUser.Initials;

                if (PlatformUser.photo != null && PlatformUser.photo.Length > 0)
                {
                    // The handler is detached from the old bitmap so a late download of it can't
                    // flip the photo flags.
                    if(Platform_Photo != null)
                    {
                        Platform_Photo.DownloadCompleted -= Platform_ProfilePhotoDownloadCompletedHandler;
                        Platform_Photo = null;
                    }
                    
                    Platform_Photo = new BitmapImage();
                    Platform_Photo.DownloadCompleted += Platform_ProfilePhotoDownloadCompletedHandler;

                    Platform_Photo.BeginInit();
                    Platform_Photo.UriSource = new Uri(PlatformUser.photo);
                    Platform_Photo.EndInit();

                    // When EndInit finishes without a download in progress, DownloadCompleted
                    // won't fire, so the handler is called directly to show the photo.
                    if (!Platform_Photo.IsDownloading)
                    {
                        Platform_ProfilePhotoDownloadCompletedHandler(null, null);
                    }
                }

                PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_ShowPhoto"));
                PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_Photo"));
                PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_ShowInitials"));
                PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("Platform_Initials"));
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(SetProfilePhotoAndInitials)} - {e}");
            }
        }
        
        #endregion
        
        #endregion

        /// <summary>
        /// Two levels above the current directory, for example a current directory of
        /// C:\work\app\bin gives C:\work.
        /// </summary>
        public static string GetProjectDirectory()
        {
            return Directory.GetParent(Directory.GetCurrentDirectory()).Parent.FullName;
        }

        #region Checking for done processes

        public void FinishImage()
        {
            TotalFinishedImages++;

            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("TotalFinishedImages"));

            // Throws after counting and raising the change when the count passes the total;
            // CreateAndAddLessons catches it in each image step.
            if(TotalFinishedImages > TotalImagesToSetup)
            {
                string error = "Downloaded images exceeding the total amount of images!!!";
                m_Logger.Warning($"{nameof(FinishImage)} - " + error);
                throw new InvalidOperationException("WARNING : " + error);
            }
        }
        
        public void FinishLesson()
        {
            TotalFinishedLessons++;

            // Integer division before the value is stored, for example 2 of 3 lessons gives 200 /
            // 3 = 66. A zero TotalLessonsToSetup throws DivideByZeroException.
            LoadingLessonsProgess = ((TotalFinishedLessons * 100) / TotalLessonsToSetup);

            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LoadingLessonsProgess"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("LoadingLessonsProgessRadial"));
            PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs("TotalFinishedLessons"));

            // The last lesson stops the connection timer, clears ImagesLoading and raises
            // LessonImagesSetupFinished, once only, since the count must equal the total exactly.
            if (TotalFinishedLessons == TotalLessonsToSetup)
            {
                m_InternetCheckTimer.Stop();

                ImagesLoading = false;

                LessonImagesSetupFinished();
            }

            if(TotalFinishedLessons > TotalLessonsToSetup)
            {
                string error = "Count of Lessons to setup exceeding the total amount of lessons!!!";
                m_Logger.Warning($"{nameof(FinishLesson)} - " + error);
                throw new InvalidOperationException("WARNING : " + error);
            }
        }

        #endregion

        #region Login Handling

        public void SetTokenData(string accessToken, string accessTokenExpiry, string refreshToken)
        {
            // Stores only in memory; StoreSignInData writes them out with the user and licence.
            AccessToken = accessToken;
            AccessTokenExpiry = accessTokenExpiry;
            RefreshToken = refreshToken;
            
            m_Logger.Information($"{nameof(SetTokenData)} - Token data are set");
        }

        #endregion

        #region Registry Handling

        public void StoreSignInData()
        {
            try
            {
                // Null PlatformUser or LicenceInfo serialize as the JSON text null. A failure to
                // store is logged and not thrown.
                string platformUserJson = JsonConvert.SerializeObject(PlatformUser);
                string licenceInfoJson = JsonConvert.SerializeObject(LicenceInfo);

                // Save info to registry
                if (!ZenneNo.Shared.Data.LauncherSettings.StoreSigninData(platformUserJson, licenceInfoJson, AccessToken, RefreshToken, AccessTokenExpiry))
                {
                    m_Logger.Error($"{nameof(StoreSignInData)} - Error saving login response in registry");
                    return;
                }

                m_Logger.Information($"{nameof(StoreSignInData)} - Sign in data stored successfully in registry");
            }
            catch (Exception e)
            {
                m_Logger.Error($"{nameof(StoreSignInData)} - Error saving login response in registry : {e}");
            }
        }

        #endregion

        #region Windows Switching

        public static void OpenInitWindow(DependencyObject depObject)
        {
            Instance.m_Logger.Information($"{nameof(OpenInitWindow)} - Open Init Window");
            
            // Cleared before the old window closes; the new window is shown first so a window
            // stays open throughout.
            ShutdownOnClose = false;
            if (depObject != null)
            {
                InitWindow window = new InitWindow();
                Window del = Window.GetWindow(depObject);
                window.Show();
                del.Close();
            }
            else
            {
                InitWindow window = new InitWindow();
                window.Show();
            }
        }

        public static void OpenLandingWindow(DependencyObject depObject)
        {
            Instance.m_Logger.Information($"{nameof(OpenLandingWindow)} - Open Landing Window");
            
            // Same order as OpenInitWindow: the new window is shown before the window that holds
            // depObject is closed.
            ShutdownOnClose = false;
            if (depObject != null)
            {
                LandingWindow window = new LandingWindow();
                Window del = Window.GetWindow(depObject);
                window.Show();
                del.Close();
            }
            else
            {
                LandingWindow window = new LandingWindow();
                window.Show();
            }
        }

        public static void OpenMainWindow(DependencyObject depObject)
        {
            Instance.m_Logger.Information($"{nameof(OpenMainWindow)} - Open Main Window");
            
            // With no depObject, the main window opens without closing any other window.
            ShutdownOnClose = false;
            if (depObject != null)
            {
                Window parentWindow = Window.GetWindow(depObject);
                MainWindow mainWindow = new MainWindow();
                mainWindow.Show();
                parentWindow.Close();
            }
            else
            {
                MainWindow window = new MainWindow();
                window.Show();
            }
        }

        #endregion
    }
}
