/*
 * Serves as the bindable view model for one lesson in the launcher, holding its install, update,
 * selection, favourite and delete state. Each setter raises PropertyChanged for its own property
 * and for the properties derived from it. Download progress arrives through UpdateProgress, and
 * reading UpdateComplete or DownloadComplete once progress reaches 100 changes the installed and
 * updating flags as a side effect. The commands built in the constructor send button actions to
 * UpdateManager, LessonsHandler, the app launcher and an uninstaller process. Init must be called
 * to receive page changes, selection resets and fetched favourites.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Serilog;
using System.Windows.Media.Imaging;
using ZenneNo.Shared.Versions;
using System.Windows.Data;
using ZenneNo.Shared;
using System.ComponentModel;
using ZenneNo.Utilities;
using ZenneNo.Logger;
using System.Threading.Tasks;
using System.Windows.Input;
using System.Globalization;
using Application = ZenneNo.Shared.Versions.Application;

namespace ZenneNo
{

    /// <summary>
    /// The class also implements IMultiValueConverter because Convert produces an object array,
    /// which is the shape SelectFunction casts its parameter to.
    /// </summary>
    public class Lesson : INotifyPropertyChanged, IMultiValueConverter
    {
        /// <summary>
        /// True while an install or update is running; CanInstall, HasUpdate and IsDownloading all
        /// derive from it.
        /// </summary>
        private bool m_IsUpdating;
        private bool m_IsInstalled;
        private float m_updateProgress;
        private bool m_HasUpdate;
        private bool m_HasCompletedUpdate;
        private bool m_IsSelected;
        /// <summary>
        /// Stays at its default of Visibility.Visible until OnPageOpened first assigns it.
        /// </summary>
        private Visibility m_CanSelect;
        /// <summary>
        /// Both buttons are captured on the first SelectFunction call, and ResetSelection can only
        /// restore them after that call has happened.
        /// </summary>
        private Button m_SelectedButton;
        private Button m_SelectButton;
        private bool m_IsFavourite;
        private bool m_IsDownloading;
        /// <summary>
        /// Once this is latched, UpdateComplete reports false, so a finished first install is never
        /// also counted as an update.
        /// </summary>
        private bool m_HasCompletedDownload;
        private bool m_IsDeleting;

        private readonly ILogger m_Logger;

        /// <summary>
        /// The constructor does not call this, so a lesson ignores page changes, selection resets
        /// and favourite fetches until Init runs, and each extra call adds another subscription.
        /// </summary>
        public void Init()
        {
            PagesManager.Instance.OnChangePage += OnPageOpened;

            LessonsHandler.OnResetLesson += ResetSelection;
            LessonsHandler.OnFavouriteFetched += CheckFavourite;
        }

        /// <summary>
        /// HasImages is based on this list's Count, and adding items raises no change notification.
        /// </summary>
        public List<BitmapImage> Images = new List<BitmapImage>();

        public event PropertyChangedEventHandler PropertyChanged = (d, e) => { };

        /// <summary>
        /// UpdateCommand is gated by CanUpdate, RunCommand by CanRun and CancelDownload by
        /// CanCancel, while the other commands are created with a null predicate.
        /// </summary>
        public Lesson()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<Lesson>();

            UpdateCommand = new DelegateCommand(Update, CanUpdate);
            CancelDownload = new DelegateCommand(CancelDownloadFunc, CanCancel);
            RunCommand = new DelegateCommand(Run, CanRun);
            DisplayLessonInfoCommand = new DelegateCommand(DisplayLessonInfo, null);
            SelectCommand = new DelegateCommand(SelectFunction, null);
            FavouriteCommand = new DelegateCommand(FavouriteFunction, null);
            DeleteCommand = new DelegateCommand(DeleteLocally, null);
        }

        /// <summary>
        /// Detaches the same three handlers that Init attached.
        /// </summary>
        ~Lesson()
        {
            PagesManager.Instance.OnChangePage -= OnPageOpened;

            LessonsHandler.OnResetLesson -= ResetSelection;
            LessonsHandler.OnFavouriteFetched -= CheckFavourite;
        }

        // ***********
        // * Getters *
        // ***********

        public BitmapImage Icon { get; set; }
        public BitmapImage Thumbnail { get; set; }
        public string Title { get; set; }
        public string Strapline { get; set; }
        public string Description { get; set; }
        public string Synopsis { get; set; }
        public string Benefits { get; set; }
        public string Acknowledgements { get; set; }
        public string SpotlightDescription { get; set; }
        public bool HasUpdate
        {
            // Reports an update only for an installed lesson that is not already updating; for
            // example, with m_HasUpdate true and m_IsUpdating true it returns false.
            get { return IsInstalled ? (m_IsUpdating ? false : m_HasUpdate) : false; }
            set
            {
                if (m_HasUpdate != value)
                {
                    m_HasUpdate = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasUpdate)));
                }
            }
        }

        /// <summary>
        /// True only when the lesson is neither installed nor currently updating.
        /// </summary>
        public bool CanInstall { get { return m_IsUpdating ? false : !m_IsInstalled; } }

        public bool IsSelected
        {
            get { return m_IsSelected; }
            set
            {
                if (m_IsSelected != value)
                {
                    m_IsSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
                }
            }
        }

        public bool HasImages { get { return Images.Count > 0; } }

        public bool ShouldShowAsLesson { get; set; }

        public bool IsInstalled
        {
            get { return m_IsInstalled; }
            set
            {
                if (m_IsInstalled != value)
                {
                    m_IsInstalled = value;

                    // CanInstall depends on m_IsInstalled, so bindings to it are notified here as
                    // well.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsInstalled)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanInstall)));
                    Data.InstalledChanged();
                }
            }
        }

        public bool IsUpdating
        {
            get
            {
                // Reading UpdateComplete can itself set IsUpdating to false through the setter, so
                // this getter may raise notifications and clear the flag when progress is at 100.
                if (m_IsUpdating && UpdateComplete)
                {
                    m_IsUpdating = false;
                    return false;
                }
                return m_IsUpdating;
            }
            set
            {
                if (m_IsUpdating != value)
                {
                    m_IsUpdating = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsUpdating)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanInstall)));
                    // HasUpdate and CanInstall both read m_IsUpdating, so their bindings must be
                    // refreshed whenever it changes.
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HasUpdate)));

                    Data.UpdatesChanged();
                }
            }
        }

        public bool IsDownloading
        {
            get
            {
                // Derived only from install and update state, meaning a running first install
                // counts as downloading; the setter just stores its own field and notifies.
                if (!m_IsInstalled && m_IsUpdating)
                    return true;

                return false;
            }
            set
            {
                if (m_IsDownloading != value)
                {
                    m_IsDownloading = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDownloading)));
                }
            }
        }

        public bool DownloadComplete
        {
            get
            {
                // At 100 percent on a lesson that is not installed, this marks it installed and
                // stops updating, which raises their notifications and Data.InstalledChanged. It
                // then latches m_HasCompletedDownload, so later reads return true.
                if (m_updateProgress >= 100.0f && !IsInstalled)
                {
                    IsInstalled = true;
                    IsUpdating = false;

                    if (IsInstalled)
                    {
                        m_HasCompletedDownload = true;
                        return true;
                    }

                    return false;
                }
                return m_HasCompletedDownload;
            }
            set
            {
                if (m_HasCompletedDownload != value)
                {
                    m_HasCompletedDownload = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadComplete)));
                }
            }
        }

        public float UpdateProgress
        {
            get { return m_updateProgress; }
            set
            {
                if (m_updateProgress != value)
                {
                    // Notifying UpdateComplete and DownloadComplete makes bound UI read those
                    // getters again, and that read is what applies the state changes at 100
                    // percent.
                    m_updateProgress = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateProgress)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateProgressText)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateComplete)));
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(DownloadComplete)));
                }
            }
        }

        public bool UpdateComplete
        {
            get
            {
                // Once a download has completed, this always returns false.
                if (m_HasCompletedDownload)
                    return false;

                // For example, progress 100 on an installed lesson clears HasUpdate and
                // IsUpdating, latches m_HasCompletedUpdate and returns true; on a lesson that is
                // not installed it clears the same flags but returns false.
                if (m_updateProgress >= 100.0f)
                {
                    HasUpdate = false;
                    IsUpdating = false;

                    if (m_IsInstalled)
                    {
                        m_HasCompletedUpdate = true;
                        return true;
                    }

                    return false;
                }
                return m_HasCompletedUpdate;
            }
            set
            {
                if (m_HasCompletedUpdate != value)
                {
                    m_HasCompletedUpdate = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(UpdateComplete)));
                }
            }
        }

        public string UpdateProgressText
        {
            get
            {
                // For example, progress 42.5 on an installed lesson produces "Updating 42.5%", and
                // on one that is not installed "Downloading 42.5%".
                return IsInstalled ? $"Updating {m_updateProgress}%" : $"Downloading {m_updateProgress}%";
            }
        }

        public string UpdateText
        {
            get
            {
                return IsInstalled ? "Update" : "Install";
            }
        }

        /// <summary>
        /// OnPageOpened sets this to Visible only while the MyLibrary page is current, and to
        /// Hidden otherwise.
        /// </summary>
        public Visibility CanSelect
        {
            get { return m_CanSelect; }
            set
            {
                if (m_CanSelect != value)
                {
                    m_CanSelect = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(CanSelect)));
                }
            }
        }

        public bool IsFavourite
        {
            get { return m_IsFavourite; }
            set
            {
                if (m_IsFavourite != value)
                {
                    m_IsFavourite = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsFavourite)));
                }
            }
        }

        public bool IsDeleting
        {
            get { return m_IsDeleting; }
            set
            {
                if (m_IsDeleting != value)
                {
                    m_IsDeleting = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsDeleting)));
                }
            }
        }

        // ************
        // * Commands *
        // ************
        public ICommand UpdateCommand { get; set; }
        public ICommand CancelDownload { get; set; }
        public ICommand RunCommand { get; set; }
        public ICommand DisplayLessonInfoCommand { get; set; }
        public ICommand SelectCommand { get; set; }
        public ICommand FavouriteCommand { get; set; }
        public ICommand DeleteCommand { get; set; }
        public Application AppData { get; set; }

        /// <summary>
        /// Because this is async void, no caller can observe a failure, so any exception from
        /// UpdateLesson is logged here instead.
        /// </summary>
        public async void Update(object param)
        {
            try
            {
                await UpdateManager.UpdateLesson(this);
            }
            catch(Exception e)
            {
                m_Logger.Error($"{nameof(Update)} - Error updating a lesson : {e}");
            }
        }

        public void SelectFunction(object param)
        {
            // The parameter must be an object array holding the select button at index 0 and the
            // selected button at index 1; any other parameter type makes the cast throw.
            object[] o = ((object[])param);
            m_SelectButton = o[0] as Button;
            m_SelectedButton = o[1] as Button;

            if (IsSelected)
            {
                m_SelectButton.Visibility = Visibility.Visible;
                m_SelectedButton.Visibility = Visibility.Hidden;

                LessonsHandler.UnselectLesson(this);
            }
            else
            {
                m_SelectedButton.Visibility = Visibility.Visible;
                m_SelectButton.Visibility = Visibility.Hidden;

                LessonsHandler.SelectLesson(this);
            }

            // The flag flips after LessonsHandler is called, so during SelectLesson or
            // UnselectLesson IsSelected still holds the previous state.
            IsSelected = !IsSelected;
        }

        public void FavouriteFunction(object param)
        {
            // The toggle happens first so that FavouriteLesson receives the new value.
            IsFavourite = !IsFavourite;

            LessonsHandler.FavouriteLesson(this, IsFavourite);
        }

        public void CancelDownloadFunc(object param)
        {
            UpdateManager.CancelDownload(this);

            // Clearing IsUpdating also raises CanInstall and HasUpdate, so the install or update
            // button can reappear.
            IsUpdating = false;
            IsDownloading = false;
        }

        /// <summary>
        /// Update the lesson to its new "Update" status
        /// </summary>
        public void UpdateLessonUI()
        {
            // Has been updated - Installed already
            if (IsInstalled)
            {
                // The installed branch clears the running-update flags and sets HasUpdate, while
                // the other branch resets the download flags.
                IsUpdating = false;
                UpdateComplete = false;
                HasUpdate = true;
            }
            // Has been downloaded - Not installed yet
            else
            {
                DownloadComplete = false;
                IsDownloading = false;
                IsInstalled = false;
            }
        }

        public bool CanUpdate(object param)
        {
            // For example, an installed lesson with a pending update that is not updating returns
            // true; reading IsUpdating here can also clear a finished update.
            return (HasUpdate || CanInstall) && !IsUpdating;
        }

        public bool CanCancel(object param)
        {
            return true;
        }

        public async void Run(object param)
        {
            // The refresh call happens before AccessToken is read into the launch argument.
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
                return;

            await Auth0Handler.Instance.RefreshAccessToken(true);

            // A lesson that is not installed launches nothing and logs nothing.
            if (IsInstalled)
            {
                m_Logger.Information("Run - Run Lesson " + Title);

                // Online installations pass the token as "/jwt <token>", except to the content
                // creator and the hub. Everything else gets an empty argument.
                string tokenArg = Data.Instance.IsOnlineInstallation && !Data.IsContentCreatorLesson(AppData.Id) && !Data.IsEdifyHubLesson(AppData.Id)
                    ? "/jwt " + Data.Instance.AccessToken
                    : string.Empty;

                EdifyAppLauncher.Run(AppData.ExecutablePath, tokenArg);
            }
        }

        public bool CanRun(object param)
        {
            // Returns false when no licence information is loaded, otherwise the licence's
            // IsActive value.
            return Data.Instance.LicenceInfo == null ? false : Data.Instance.LicenceInfo.IsActive;
        }

        public void DisplayLessonInfo(object param)
        {
            // The selection is reset across lessons before this lesson's info is displayed.
            LessonsHandler.ResetSelection();

            Data.Instance.DisplayLessonInfo(this, true);
        }

        private async void DeleteLocally(object param)
        {
            IsDeleting = true;

            // Runs Uninstall.exe from the folder that contains the lesson's executable.
            System.Diagnostics.Process uninstaller =
                System.Diagnostics.Process.Start(System.IO.Path.GetDirectoryName(AppData.ExecutablePath) + "/Uninstall.exe");

            if (uninstaller != null)
            {
                // The wait runs off the UI thread, so the window stays responsive
                await Task.Run(() => uninstaller.WaitForExit());
                uninstaller.Dispose();

                m_Logger.Information($"DeleteLocally - Lesson {AppData.AppDisplayName} deleted");
                // The lesson's state is reset only after the uninstaller has exited, and the
                // rescan and clearing IsDeleting come after that.
                SetAsUninstalled();
                await Task.Delay(100);
                Data.Instance.RescanInstalled();
                await Task.Delay(100);

                IsDeleting = false;
            }
        }

        public void SetAsUninstalled()
        {
            IsInstalled = false;
            // Progress is zeroed before UpdateLessonUI because, if it stayed at 100, the next read
            // of DownloadComplete would mark the lesson installed again.
            UpdateProgress = 0;
            UpdateLessonUI();
        }

        //This works because of the way xaml converts the binding - MultiBinding - so that it's stored in entirety in the values array. The use of these would not work for other things.
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Returns a shallow copy of the bound values array rather than the array itself.
            return values.Clone();
        }

        //This can't be used, and so throws an exception if ConvertBack is called somehow
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Used when a new lesson is selected, will reset the button states if another lesson has been waiting to do something.
        /// </summary>
        private void ResetSelection(Lesson lesson)
        {
            // Every lesson receives this event, but only the lesson it names reacts, and only when
            // that lesson is selected.
            if (lesson != this)
                return;

            if (!IsSelected)
                return;

            if (m_SelectButton != null && m_SelectedButton != null)
            {
                m_SelectButton.Visibility = Visibility.Visible;
                m_SelectedButton.Visibility = Visibility.Hidden;

                IsSelected = false;
            }
            else
            {
                m_Logger.Error("ResetSelection - Select buttons aren't assigned properly");
            }
        }

        private void OnPageOpened(PageType pageOpened, PageType pageClosed)
        {
            // Both page arguments are ignored, and the current page is read directly from
            // PagesManager.
            bool show = PagesManager.Instance.CurrentPage == PageType.MyLibrary;

            CanSelect = show ? Visibility.Visible : Visibility.Hidden;
        }

        private void CheckFavourite()
        {
            // Reads AppData.Id, so AppData must be assigned before favourites are fetched.
            IsFavourite = LessonsHandler.FavouriteList.Contains(AppData.Id);
        }
    }
}
