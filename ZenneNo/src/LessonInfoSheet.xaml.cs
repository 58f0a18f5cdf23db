/*
 * Shows the details page for one lesson and drives its download, update, cancel and launch
 * actions. Setting AppID, usually from a lesson-info request, looks the lesson up in the shared
 * lesson list, then fills the text, images, button states and command bindings from it. Progress,
 * completion, cancel and connection events arrive from static UpdateManager events for every
 * lesson, so each handler first checks that the event is about the lesson shown. Two dispatcher
 * timers share the page: one turns byte counts into a speed every two seconds during a download,
 * the other holds the completion panel for two seconds before the normal buttons return.
 */
using ZenneNo.Localisation;
using ZenneNo.Shared;
using ZenneNo.Utilities;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace ZenneNo
{
    public partial class LessonInfoSheet : UserControl
    {
        private string m_AppVersion = "";

        /// <summary>
        /// Found with the same id match as m_App, so both fields refer to the same lesson;
        /// download, update and cancel actions go through this one.
        /// </summary>
        private Lesson m_AppUpdate;
        private Lesson m_App;
        private bool m_IsAppInstalled = false;

        /// <summary>
        /// Rebuilt for each lesson in LinkCommands; the routed-command handlers forward to these
        /// fields.
        /// </summary>
        private ICommand DownloadCommand;
        private ICommand UpdateCommand;
        private ICommand CancelDownloadCommand;
        private ICommand RunCommand;

        private DispatcherTimer m_DownloadSpeedIntervalTimer = null;
        /// <summary>
        /// Byte total seen at the previous speed tick; the gap to m_TotalBytesDownloaded is what
        /// arrived during one interval.
        /// </summary>
        private float m_BytesDownloadedOnInterval = 0f;
        private float m_TotalBytesDownloaded = 0f;

        private DispatcherTimer m_InstallCompleteTimer = null;
        /// <summary>
        /// Seconds between speed ticks, also the divisor that turns the bytes of one interval into
        /// bytes per second.
        /// </summary>
        private float m_DownloadSpeedTimerTickRate = 2f;

        /// <summary>
        /// Registered under the name "AppID" with an empty-string default; a change runs
        /// OnSetAppChanged, which refreshes the whole sheet.
        /// </summary>
        public static readonly DependencyProperty SetAppID =
             DependencyProperty.Register("AppID",
             typeof(string),
             typeof(LessonInfoSheet),
             new PropertyMetadata("", OnSetAppChanged));

        public string AppID
        {
            get { return (string)GetValue(SetAppID); }
            set { SetValue(SetAppID, value); }
        }

        /// <summary>
        /// WPF calls this static callback only when the stored value actually changes, so asking
        /// for the lesson already shown does not refresh the sheet again.
        /// </summary>
        private static void OnSetAppChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            LessonInfoSheet target = d as LessonInfoSheet;
            target.OnSetAppChanged(e);
        }

        /// <summary>
        /// UpdateUI runs first because its lookup sets m_App, which SetAppInfo, LinkCommands and
        /// InitialiseCarousel all read.
        /// </summary>
        private void OnSetAppChanged(DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is null)
            {
                return;
            }

            UpdateUI();
            SetAppInfo();
            LinkCommands();
            InitialiseCarousel();
        }

        public LessonInfoSheet()
        {
            InitializeComponent();

            Data.Instance.LessonInfoDisplayRequested += UpdateLessonInfo;

            UpdateManager.OnDownloadPermissionDeclined += DownloadPermissionDeclinedHandler;
            UpdateManager.OnPercentageUpdate += PercentageUpdateHandler;
            UpdateManager.OnBytesUpdate += BytesUpdateHandler;
            UpdateManager.OnDownloadCompleted += DownloadCompletedHandler;
            UpdateManager.OnDownloadCancelled += DownloadCancelledHandler;
            UpdateManager.OnInternetConnectionError += InternetConnectionErrorHandler;

            PagesManager.Instance.OnChangePage += OnPageOpened;

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        private void OnWindowClosed(object sender, System.EventArgs e)
        {
            Data.Instance.LessonInfoDisplayRequested -= UpdateLessonInfo;

            UpdateManager.OnDownloadPermissionDeclined -= DownloadPermissionDeclinedHandler;
            UpdateManager.OnPercentageUpdate -= PercentageUpdateHandler;
            UpdateManager.OnBytesUpdate -= BytesUpdateHandler;
            UpdateManager.OnDownloadCompleted -= DownloadCompletedHandler;
            UpdateManager.OnDownloadCancelled -= DownloadCancelledHandler;
            UpdateManager.OnInternetConnectionError -= InternetConnectionErrorHandler;

            PagesManager.Instance.OnChangePage -= OnPageOpened;
        }

        /// <summary>
        /// Runs on every page change; only a change that opens or closes the lesson-info page
        /// reaches OnOpen or OnClose.
        /// </summary>
        private void OnPageOpened(PageType opened, PageType closed)
        {
            if (opened == PageType.LessonInfo)
            {
                OnOpen();
            }
            else if (closed == PageType.LessonInfo)
            {
                OnClose();
            }
        }
        
        private void OnOpen()
        {
            
        }

        private void OnClose()
        {

        }

        /// <summary>
        /// Writing AppID goes through the dependency property, so this one assignment triggers the
        /// full refresh in OnSetAppChanged. The footer is shown only when the caller says the user
        /// can go back.
        /// </summary>
        private void UpdateLessonInfo(Lesson lesson, bool canGoBack)
        {
            AppID = lesson.AppData.Id;
            Footer.Visibility = canGoBack ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Uses the first lesson whose AppData.Id equals AppID, and copies its installed flag into
        /// m_IsAppInstalled.
        /// </summary>
        private void FindIfAppInstalled()
        {
            List<Lesson> allLessons = Data.Instance.Lessons.ToList();

            m_App = allLessons.Find(x => x.AppData.Id == AppID);

            List<Lesson> allInstalled = Data.Instance.Installed.ToList();
            m_IsAppInstalled = m_App.IsInstalled;

            m_AppUpdate = allLessons.Find(x => x.AppData.Id == AppID);
        }

        /// <summary>
        /// Picks one of three button layouts: a progress panel while the lesson is updating,
        /// update-only buttons when the lesson is the launcher itself, and otherwise download for a
        /// lesson that is not installed or launch for one that is, with the update button shown
        /// whenever an update exists.
        /// </summary>
        private void UpdateUI()
        {
            FindIfAppInstalled();

            bool hasUpdate = false;
            if(m_AppUpdate is not null)
            {
                hasUpdate = m_AppUpdate.HasUpdate;
            }
            UpdateAvailableText.Visibility = hasUpdate ? Visibility.Visible : Visibility.Hidden;

            if (m_App.IsUpdating)
            {
                InstallationDisplay.Visibility = Visibility.Visible;
                DownloadButtonDisplay.Visibility = Visibility.Hidden;
                NormalButtonDisplay.Visibility = Visibility.Hidden;
                InstallationCompleteDisplay.Visibility = Visibility.Hidden;
            }
            else if (Data.Instance.IsAppTheLauncher(m_App))
            {
                InstallationDisplay.Visibility = Visibility.Hidden;
                InstallationCompleteDisplay.Visibility = Visibility.Hidden;

                DownloadButtonDisplay.Visibility = Visibility.Hidden;
                // The launcher cannot be downloaded or launched from here, so its normal button
                // row appears only to carry the update button.
                NormalButtonDisplay.Visibility = hasUpdate ? Visibility.Visible : Visibility.Collapsed;

                LaunchButton.Visibility = Visibility.Hidden;
                UpdateButton.Visibility = hasUpdate ? Visibility.Visible : Visibility.Collapsed;
            }
            else
            {
                InstallationDisplay.Visibility = Visibility.Hidden;
                InstallationCompleteDisplay.Visibility = Visibility.Hidden;

                DownloadButtonDisplay.Visibility = m_IsAppInstalled ? Visibility.Collapsed : Visibility.Visible;
                NormalButtonDisplay.Visibility = m_IsAppInstalled ? Visibility.Visible : Visibility.Collapsed;

                LaunchButton.Visibility = m_IsAppInstalled ? Visibility.Visible : Visibility.Collapsed;
                UpdateButton.Visibility = hasUpdate ? Visibility.Visible : Visibility.Collapsed;
            }

            // The name line shows the release version of m_AppUpdate when it has an update and of
            // m_App otherwise; both name the same lesson, so the text is the same either way.
            if (hasUpdate)
            {
                UpdateAppName.Text = string.Format(m_AppUpdate.Title + " v" + m_AppUpdate.AppData.ReleaseVersion);
            }
            else
            {
                UpdateAppName.Text = string.Format(m_App.Title + " v" + m_App.AppData.ReleaseVersion);
            }
        }

        /// <summary>
        /// Fills the static details from m_App, falling back to m_AppUpdate only when m_App is null
        /// and an update is flagged.
        /// </summary>
        private void SetAppInfo()
        {
            Lesson il = null;
            if(m_App is not null)
            {
                il = m_App;
            }
            else if(m_AppUpdate.HasUpdate)
            {
                il = m_AppUpdate;
            }

            if(il is not null)
            {
                m_AppVersion = il.AppData.ReleaseVersion;
                LocalAppName.Text = il.Title;
                LocalAppVersionNumber.Text = string.Format("v" + m_AppVersion);
                MultiLineHeroDescription.Text = il.Strapline;

                LocalAppDescription.Text = il.Description;

                // Lessons of these two kinds list what the user can do, so their synopsis heading
                // reads differently.
                if (Data.IsTeachingAppLesson(il.AppData.Id) || Data.IsEdifyHubLesson(il.AppData.Id))
                {
                    LocalAppSynopsisHeader.Text = "You can:";
                }
                else
                {
                    LocalAppSynopsisHeader.Text = "Synopsis";
                }

                LocalAppSynopsis.Text = il.Synopsis;
                LocalAppBenefits.Text = il.Benefits;
                LocalAppAcknowledgements.Text = il.Acknowledgements;

                // A heading is collapsed when its text is empty, so a lesson with no benefits text
                // shows neither the heading nor a blank block.
                LocalAppSynopsisHeader.Visibility = il.Synopsis.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                LocalAppBenefitsHeader.Visibility = il.Benefits.Length > 0 ? Visibility.Visible : Visibility.Collapsed;
                LocalAppAcknowledgementsHeader.Visibility = il.Acknowledgements.Length > 0 ? Visibility.Visible : Visibility.Collapsed;

                AppIcon.Source = il.Icon;
                // Image 0 is left to the carousel; the side images use indexes 1 and 2. With two
                // images the top gets Images[1] and the bottom stays empty.
                int numImages = il.Images.Count;
                SideImageTop.Source = numImages > 1 ? il.Images[1] : null;
                SideImageBottom.Source = numImages > 2 ? il.Images[2] : null;
            }
        }

        private void LinkCommands()
        {
            DownloadCommand = new DelegateCommand(DownloadHandler);
            UpdateCommand = new DelegateCommand(UpdateHandler);
            CancelDownloadCommand = new DelegateCommand(CancelHandler);
            // For this one fixed id the launch action opens the lesson creator through the shared
            // command; every other lesson runs its own RunCommand.
            RunCommand = (AppID == "fc408a9e-8a1d-49e7-b787-5239db9e7567") ? Data.Instance.OpenLessonCreatorCommand : m_App.RunCommand;

            DownloadButton.Command = DownloadCommand;
            UpdateButton.Command = UpdateCommand;
            CancelButton.Command = CancelDownloadCommand;

            // The routed Launch, InstallOrUpdate and CancelUpdate commands forward to the fields
            // above, so buttons that use the routed commands follow the lesson currently shown.
            CommandBinding LaunchCommandBinding = new CommandBinding(Launch, LaunchCommand_Executed, LaunchCommand_CanExecute);
            CommandBinding InstallOrUpdateCommandBinding = new CommandBinding(InstallOrUpdate, InstallOrUpdateCommand_Executed, InstallOrUpdateCommand_CanExecute);
            CommandBinding CancelCommandBinding = new CommandBinding(CancelUpdate, CancelCommand_Executed, CancelCommand_CanExecute);
            CommandBinding BackCommandBinding = new CommandBinding(Back, BackCommand_Executed);

            // The bindings of the lesson shown before are replaced, not added to.
            CommandBindings.Clear();
            CommandBindings.Add(LaunchCommandBinding);
            CommandBindings.Add(InstallOrUpdateCommandBinding);
            CommandBindings.Add(CancelCommandBinding);
            CommandBindings.Add(BackCommandBinding);
        }

        /* carousel */

        private void InitialiseCarousel()
        {
            // The carousel gets every image of the lesson, including the one skipped by the side
            // images.
            Carousel.Initialise(m_App.Images);
        }

        /* timers */

        private void StartDownloadSpeedIntervalTimer()
        {
            // Any earlier timer is stopped and its handler removed first; otherwise the old timer
            // would keep ticking beside the new one.
            StopTimerIfActive(ref m_DownloadSpeedIntervalTimer, OnDownloadSpeedIntervalTimer_Tick);
            StartTimer(ref m_DownloadSpeedIntervalTimer, m_DownloadSpeedTimerTickRate, OnDownloadSpeedIntervalTimer_Tick);
        }

        private void StartInstallCompleteTimer()
        {
            StopTimerIfActive(ref m_InstallCompleteTimer, OnInstallCompleteTimerComplete);
            // A two-second one-shot: its tick handler stops the timer before refreshing the
            // buttons.
            StartTimer(ref m_InstallCompleteTimer, 2f, OnInstallCompleteTimerComplete);
        }

        /// <summary>
        /// The ref parameter lets one helper store the new timer in whichever field the caller
        /// passes.
        /// </summary>
        private void StartTimer(ref DispatcherTimer timer, float seconds, System.EventHandler tickFunc)
        {
            timer = new DispatcherTimer();
            timer.Interval = System.TimeSpan.FromSeconds(seconds);
            timer.Tick += tickFunc;
            timer.Start();
        }

        private void StopTimerIfActive(ref DispatcherTimer timer, System.EventHandler tickFunc)
        {
            if (timer is not null)
            {
                timer.Stop();
                timer.Tick -= tickFunc;
                timer = null;
            }
        }

        private double BytesToMegabytes(float bytes)
        {
            // 1 megabyte = 1,048,576 bytes
            // check if bytes is 0 to avoid a divide by 0 exception
            return bytes != 0f ? bytes / 1048576f : 0d;
        }

        /* handlers */

        public void DownloadHandler(object param)
        {
            InstallTypeName.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation("General_Downloading"));
            InstallTypeNameOnCompletion.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation("Launcher_EdifyLibrary_DownloadComplete"));
            Install(param);
        }

        public void UpdateHandler(object param)
        {
            InstallTypeName.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation("Launcher_EdifyLibrary_Updating"));
            InstallTypeNameOnCompletion.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation("Launcher_EdifyLibrary_UpdateComplete"));
            Install(param);
        }

        /// <summary>
        /// Without a connection nothing starts and the layout is left unchanged. Otherwise the byte
        /// counters are zeroed before the speed timer starts, so the first tick measures from the
        /// start of this download rather than from an earlier one.
        /// </summary>
        private void Install(object param)
        {
            if (UrlHelper.IsConnectedToInternet() == false)
            {
                Data.Instance.ShowPopup("No internet connection!" + "\n" + "Please check your internet connection and try again.");
                return;
            }

            m_AppUpdate?.UpdateCommand.Execute(param);

            m_TotalBytesDownloaded = 0f;
            m_BytesDownloadedOnInterval = 0f;

            DownloadSpeed.Text = "0 MB/s";
            StartDownloadSpeedIntervalTimer();
            InstallationDisplay.Visibility = Visibility.Visible;
            DownloadButtonDisplay.Visibility = Visibility.Hidden;
            NormalButtonDisplay.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// After the cancel request the layout is rebuilt from the lesson state, which puts the
        /// download or normal buttons back.
        /// </summary>
        public void CancelHandler(object param)
        {
            m_AppUpdate?.CancelDownload.Execute(param);
            UpdateUI();
        }

        private void DownloadPermissionDeclinedHandler(Lesson lesson)
        {
            if (lesson != m_App)
            {
                return;
            }

            lesson.UpdateLessonUI();
            UpdateUI();
        }

        private void PercentageUpdateHandler(Lesson lesson, float progress)
        {
            if (lesson != m_App)
            {
                return;
            }

            // The fill is the same share of the background width as the percentage: a 300-wide
            // background at 40 gives a fill 120 wide.
            ProgressFill.Width = ProgressFillBkg.ActualWidth / 100 * progress;
            PercentageProgress.Text = string.Format("{0}%", progress);
        }

        private void BytesUpdateHandler(Lesson lesson, float bytesReceived, float totalBytes)
        {
            if (lesson != m_App)
            {
                return;
            }

            // Only the latest total is stored; the speed timer works out the rate from it.
            m_TotalBytesDownloaded = bytesReceived;
            BytesProgress.Text = BytesToMegabytes(bytesReceived).ToString("0.00") + "/" + BytesToMegabytes(totalBytes).ToString("0.00") + " MB";
        }

        /// <summary>
        /// Speed is the bytes added since the last tick divided by the tick length. With 6,291,456
        /// bytes at the last tick and 10,485,760 now, 4,194,304 / 2 gives 2,097,152 bytes per
        /// second, shown as 2.00 MB/s.
        /// </summary>
        private void OnDownloadSpeedIntervalTimer_Tick(object sender, System.EventArgs e)
        {
            float downloadSpeed = (m_TotalBytesDownloaded - m_BytesDownloadedOnInterval) / m_DownloadSpeedTimerTickRate;
            DownloadSpeed.Text = BytesToMegabytes(downloadSpeed).ToString("0.00") + " MB/s";
            m_BytesDownloadedOnInterval = m_TotalBytesDownloaded;
        }

        private void OnInstallCompleteTimerComplete(object sender, System.EventArgs e)
        {
            StopTimerIfActive(ref m_InstallCompleteTimer, OnInstallCompleteTimerComplete);
            UpdateUI();
        }

        /// <summary>
        /// Swaps the progress panel for the completion panel; the install-complete timer brings
        /// back the normal buttons two seconds later.
        /// </summary>
        private void DownloadCompletedHandler(Lesson lesson)
        {
            if (lesson != m_App)
            {
                return;
            }

            StopTimerIfActive(ref m_DownloadSpeedIntervalTimer, OnDownloadSpeedIntervalTimer_Tick);
            StartInstallCompleteTimer();

            InstallationCompleteDisplay.Visibility = Visibility.Visible;
            InstallationDisplay.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Only the speed timer stops here; the buttons are reset by CancelHandler, which calls
        /// UpdateUI.
        /// </summary>
        private void DownloadCancelledHandler(Lesson lesson)
        {
            if (lesson != m_App)
            {
                return;
            }

            StopTimerIfActive(ref m_DownloadSpeedIntervalTimer, OnDownloadSpeedIntervalTimer_Tick);
        }

        private void InternetConnectionErrorHandler(Lesson obj)
        {
            // The popup appears only when the check confirms there is no connection, but the
            // download of the lesson shown is cancelled either way.
            if (UrlHelper.IsConnectedToInternet() == false)
            {
                Data.Instance.ShowPopup("No internet connection!" + "\n" + "Please check your internet connection and try again.");
            }

            if (obj == m_App)
                CancelHandler(obj);
        }

        /// <summary>
        /// The routed command is enabled only when the command chosen in LinkCommands can run.
        /// </summary>
        private void LaunchCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = RunCommand.CanExecute(sender);
        }

        private void LaunchCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            RunCommand.Execute(sender);
        }

        /// <summary>
        /// The routed command enables and runs UpdateCommand, so it always goes through
        /// UpdateHandler and uses the updating captions, even for a lesson that is not installed.
        /// </summary>
        private void InstallOrUpdateCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = UpdateCommand.CanExecute(sender);
        }

        private void InstallOrUpdateCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            UpdateCommand.Execute(sender);
        }

        private void CancelCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CancelDownloadCommand.CanExecute(sender);
        }

        private void CancelCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            CancelDownloadCommand.Execute(sender);
        }

        public static RoutedCommand Launch = new RoutedCommand();
        public static RoutedCommand InstallOrUpdate = new RoutedCommand();
        public static RoutedCommand CancelUpdate = new RoutedCommand();
        public static RoutedCommand Back = new RoutedCommand();

        /// <summary>
        /// Hands the lesson shown back to Data, which decides how the info page is closed.
        /// </summary>
        private void BackCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            Data.Instance.HideLessonInfo(m_App);
        }
    }
}
