using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using IdentityModel.OidcClient.Browser;
using Microsoft.Win32;
using ZenneNo.Behaviours;
using ZenneNo.Localisation;
using ZenneNo.Logger;
using ZenneNo.Shared;
using ZenneNo.Utilities;
using Serilog;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for MainPage.xaml
    /// </summary>
    public partial class MainPage : UserControl
    {
        #region PRIVATE MEMBERS *************************************************************************************

        private static ResourceDictionary _resourceDictionary;
        private ScrollViewer[] m_ScrollViewers;
        private ScrollViewer m_PreviousScrollViewer;
        private readonly ILogger m_Logger;

        #endregion PRIVATE MEMBERS

        #region PUBLIC MEMBERS **************************************************************************************

        /// <summary>
        /// Account logout command (called when session is invalid)
        /// </summary>
        public ICommand ForceLogOutCommand { get; private set; }

        /// <summary>
        /// Populates the interface with content specific to a standard (non-corporate) user.
        /// </summary>
        public MainPage()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<MainPage>();
            // Must run before UpdateUIForDevelopmentBuild, which reads named elements and the
            // merged resources that InitializeComponent creates.
            InitializeComponent();
            UpdateUIForDevelopmentBuild();
            Loaded += MainPage_Loaded;

            if (Data.Instance.IsOnlineInstallation)
            {
                if (!Data.Instance.LessonCreatorInstalled)
                {
                    UpdatesToggle.IsChecked = true;
                    // Runs before OnLoad has built m_ScrollViewers. This is fine because
                    // SyncSheets does not use that array.
                    SyncSheets();
                }
            }
            else
            {
                // Adjust margins of the toggles to account for LogOutButton
                SidebarToggles.Margin = new Thickness(0, -96, 0, 0);
            }

            // The log-out handler does not read its sender or arguments, so passing nulls is
            // enough.
            ForceLogOutCommand = new DelegateCommand(param => { LogOutButton_OnClick(null, null); });

            // Set up the greeting text so that it updates when user data has loaded
            Greeting.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation(Data.Instance.Greeting));
        }

        #endregion PUBLIC MEMBERS

        #region PRIVATE METHODS *************************************************************************************

        /// <summary>
        /// Update the logo in the top left hand corner when on the development build
        ///     Being designed to be called from constructor.
        /// </summary>
        private void UpdateUIForDevelopmentBuild()
        {
            // Only get the relevant resources if this is the development version
            if (!Data.Instance.IsDevelopment)
            {
                return;
            }

            // Update the logo to be the blue one
            EdifyLogo.Source = (BitmapImage)Resources["EdifyLogoBlue"];

            // Fetch the new brushes applied to the background elements
            var newLogoBackgroundBrush = (Brush)Resources["DevelopmentBackgroundBrush"];
            var newTopBarBackgroundBrush = (Brush)Resources["DevelopmentBackgroundBrush"];

            // Apply new brushes to background elements
            EdifyLogoBackground.Background = newLogoBackgroundBrush;
            TopBarBackground.Background = newTopBarBackgroundBrush;
        }

        /// <summary>
        /// Event handler for Loaded
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {
            // Subscribing waits for Loaded because Window.GetWindow finds the hosting window only
            // once the page is in a visual tree.
            SubscribeEvents();
        }

        /// <summary>
        /// Handle Main window Closing, unsubscribe event to prevent memory leak
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void MainWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnsubscribeEvents();
        }

        /// <summary>
        /// Subscribe to events
        /// </summary>
        private void SubscribeEvents()
        {
            // When toggling modes we will need to handle updating what content is shown on the lesson info page
            Data.Instance.LessonInfoDisplayRequested += SetLessonInfoPageToVisible;
            Data.Instance.LessonInfoHideRequested += GoToPreviousScrollViewer;
            Data.Instance.GoToEdifyTeacherTabFromHome += OnGoToEdifyTeacherTabFromHome;

            // Only these four sheets get the custom wheel speed. The other sheets scroll at the
            // default rate.
            HomeSheet.PreviewMouseWheel += HandleScrollSpeed;
            EdifyTeacherSheet.PreviewMouseWheel += HandleScrollSpeed;
            ProjectsSheet.PreviewMouseWheel += HandleScrollSpeed;
            LessonsSheet.PreviewMouseWheel += HandleScrollSpeed;

            Auth0Handler.OnRefreshTokenInvalid += OnRefreshTokenInvalid;
            Auth0Handler.OnAccessTokenCheckFailed += OnAccessTokenCheckFailed;

            // Unsubscribe events on Window Closing
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                // Auth0Handler's events are static and hold a reference to this page. Removing the
                // handlers on window close lets the page be collected.
                mainWindow.Closing += MainWindow_Closing;
            }
        }

        /// <summary>
        /// Unsubscribe events to prevent memory leak
        /// </summary>
        private void UnsubscribeEvents()
        {
            // Removing a handler that was never added does nothing, so this is safe to run even if
            // SubscribeEvents did not.
            Data.Instance.LessonInfoDisplayRequested -= SetLessonInfoPageToVisible;
            Data.Instance.LessonInfoHideRequested -= GoToPreviousScrollViewer;

            Data.Instance.GoToEdifyTeacherTabFromHome -= OnGoToEdifyTeacherTabFromHome;

            HomeSheet.PreviewMouseWheel -= HandleScrollSpeed;
            EdifyTeacherSheet.PreviewMouseWheel -= HandleScrollSpeed;
            ProjectsSheet.PreviewMouseWheel -= HandleScrollSpeed;
            LessonsSheet.PreviewMouseWheel -= HandleScrollSpeed;

            Auth0Handler.OnRefreshTokenInvalid -= OnRefreshTokenInvalid;
            Auth0Handler.OnAccessTokenCheckFailed -= OnAccessTokenCheckFailed;

            // When the page is no longer in a window, removal of the Closing handler is skipped.
            if (Window.GetWindow(this) is MainWindow mainWindow)
            {
                mainWindow.Closing -= MainWindow_Closing;
            }
        }

        /// <summary>
        /// Built once on first access and shared by every MainPage instance.
        /// </summary>
        private static ResourceDictionary ResourceDictionary
        {
            get
            {
                if (_resourceDictionary == null)
                {
                    _resourceDictionary = new ResourceDictionary
                    {
                        Source = new Uri("/Resources/EdifyResourceDictionary.xaml", UriKind.Relative),
                    };
                }

                return _resourceDictionary;
            }
        }
        
        /// <summary>
        /// Returns null for a null input or when no Rectangle exists anywhere below it.
        /// </summary>
        private static Rectangle GetChildRectangleElement(DependencyObject dependencyObject)
        {
            if (dependencyObject != null)
            {
                for (var i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObject); i++)
                {
                    var child = VisualTreeHelper.GetChild(dependencyObject, i);
                    // Depth-first, in child order. The first Rectangle found is the one whose fill
                    // marks the checked state.
                    var childRectangleElement = child as Rectangle ?? GetChildRectangleElement(child);

                    if (childRectangleElement != null)
                    {
                        return childRectangleElement;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Go to edify teacher
        /// </summary>
        private void OnGoToEdifyTeacherTabFromHome()
        {
            HomeToggle.IsChecked = false;
            EdifyTeacherToggle.IsChecked = true;
            SyncSheets();
        }

        #region UI Element Handling

        /// <summary>
        /// On load
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Must be filled before GetVisibleScrollViewer runs, which iterates the array without
            // a null check. Array order decides which sheet wins if more than one is visible.
            m_ScrollViewers = new[]
            {
                HomeSheet,
                EdifyTeacherSheet,
                ProjectsSheet,
                LessonsSheet,
                UpdatesSheet,
                EventsSheet,
                EventInfoSheet,
                PastEventsSheet,
            };

            // SyncSheets below collapses this sheet again unless EdifyTeacherToggle is checked and
            // the account is licensed.
            DisplaySheet(EdifyTeacherSheet);

            SyncSheets();
        }

        /// <summary>
        /// Show popup and log out if refresh token invalid
        /// </summary>
        /// <param name="errorType"></param>
        private void OnRefreshTokenInvalid(Auth0Handler.Auth0ErrorType errorType)
        {
            // UserCancel shows nothing and keeps the user signed in. Every other value, including
            // unlisted ones, shows a popup whose command logs out.
            switch (errorType)
            {
                case Auth0Handler.Auth0ErrorType.Forbidden:
                    Data.Instance.ShowPopup("Your session has expired, login again!", ForceLogOutCommand);
                    break;
                case Auth0Handler.Auth0ErrorType.Error:
                    Data.Instance.ShowPopup("Error occurred!\nContact support for details.", ForceLogOutCommand);
                    break;
                case Auth0Handler.Auth0ErrorType.LicenceError:
                    Data.Instance.ShowPopup("Your edify licence isn't active.\nContact support for details.", ForceLogOutCommand);
                    break;
                case Auth0Handler.Auth0ErrorType.UserCancel:
                    // No need to handle this case
                    break;
                default:
                    Data.Instance.ShowPopup("Error occurred!\nContact support for details.", ForceLogOutCommand);
                    break;
            }
        }

        /// <summary>
        /// Show popup and log out if token check failed
        /// </summary>
        /// <param name="errorType"></param>
        private void OnAccessTokenCheckFailed(Auth0Handler.Auth0ErrorType errorType)
        {
            // The error type is ignored. Every failed check leads to the same popup and logout.
            Data.Instance.ShowPopup("Error occurred!\nContact support for details.", ForceLogOutCommand);
        }

        /// <summary>
        /// Go to the edify wiki pages
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void TutorialsButton_OnClick(object sender, RoutedEventArgs e)
        {
            UrlHelper.LaunchWebsite("support");
        }

        /// <summary>
        /// Go to the Auth0 profile page
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void ProfileButton_OnClick(object sender, RoutedEventArgs e)
        {
            UrlHelper.LaunchProfilePage();
        }

        /// <summary>
        /// Call a logout
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private async void LogOutButton_OnClick(object sender, RoutedEventArgs e)
        {
            m_Logger.Information("LogOutButton_OnClick - Logout button clicked");

            var logOutStatus = await Auth0Handler.Instance.RequestLogout();

            // On any result other than Success, the sign-in data is kept and the user stays on
            // this page. The popup has no command, so closing it does not retry.
            if (logOutStatus != BrowserResultType.Success)
            {
                Data.Instance.ShowPopup("Error error logging out, Try again!", null);
                return;
            }

            // Sign-in data is cleared before switching to the landing page, so the landing window
            // does not open with the old session.
            Shared.Data.LauncherSettings.ClearSigninData();
            PagesManager.Instance.ChangePage(PageType.LandingPage);
            Data.OpenLandingWindow(this);
        }

        /// <summary>
        /// Activate the home page toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void HomeToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.Home);
            SyncSheets();
        }

        /// <summary>
        /// Activate the edify teacher toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void EdifyTeacherToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.EdifyTeacher);
            Data.Instance.DisplayEdifyTeacherLessonInfo();
            SyncSheets();
        }

        /// <summary>
        /// Activate the my library toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void MyLibraryToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.MyLibrary);
            MyLibraryToggle.IsChecked = true;
            SyncExpandableToggles();
            SyncSheets();

            // Request and reset to first screen when navigating to library page.
            Data.Instance.RequestLibraryScreenReset();
        }

        /// <summary>
        /// Sync the sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void MyLibraryLessonsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            SyncSheets();
        }

        /// <summary>
        /// Activate the edify library toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void EdifyLibraryToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.EdifyLibrary);
            EdifyLibraryToggle.IsChecked = true;

            // Opening the library clears the count of new lessons.
            Data.Instance.NumNewLessons = 0;
            Data.InstalledChanged();
            SyncExpandableToggles();
            SyncSheets();
        }

        /// <summary>
        /// Set the number of new lessons and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void EdifyLibraryLessonsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            Data.Instance.NumNewLessons = 0;
            Data.InstalledChanged();
            SyncSheets();
        }

        /// <summary>
        /// Activate the updates toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param> 
        /// <param name="e">Event arguments</param>
        private void UpdatesToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.ReleaseNotes);

            SyncSheets();
        }

        /// <summary>
        /// Activate the events toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void EventsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.Events);
            EventsToggle.IsChecked = true;
            // Entering Events always starts on the main list rather than Past Events.
            PastEventsToggle.IsChecked = false;

            SyncExpandableToggles();
            SyncSheets();
        }

        /// <summary>
        /// Activate the past events toggle and sync sheets
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void PastEventsToggle_OnClick(object sender, RoutedEventArgs e)
        {
            PagesManager.Instance.ChangePage(PageType.PastEvents);
            // PastEventsToggle sits in a different parent panel from the other radio buttons, so
            // it forms its own group. Checking it leaves EventsToggle checked and the sub-toggles
            // visible.
            PastEventsToggle.IsChecked = true;
            SyncSheets();
            // Stops the routed Click from bubbling further to ancestor handlers.
            e.Handled = true;
        }

        private ScrollViewer GetVisibleScrollViewer()
        {
            foreach (var scrollViewer in m_ScrollViewers)
            {
                if (scrollViewer.Visibility == Visibility.Visible)
                {
                    return scrollViewer;
                }
            }

            // Null when every sheet is hidden or collapsed. UnlicencedSheet is not in the list, so
            // it is never returned.
            return null;
        }

        private void SetLessonInfoPageToVisible(Lesson lesson, bool canGoBack)
        {
            // Remember scroll viewer before setting visibilities.
            var scrollViewer = GetVisibleScrollViewer();
            // Null when no sheet is visible, for example when lesson info is already open. The
            // earlier remembered sheet is then kept, so going back returns past it.
            if (scrollViewer != null)
            {
                m_PreviousScrollViewer = scrollViewer;
            }

            HomeSheet.Visibility = Visibility.Collapsed;
            // Lesson info is shown inside EdifyTeacherSheet, so that sheet stays visible while the
            // others are collapsed.
            DisplaySheet(EdifyTeacherSheet);
            ProjectsSheet.Visibility = Visibility.Collapsed;
            LessonsSheet.Visibility = Visibility.Collapsed;
            UpdatesSheet.Visibility = Visibility.Collapsed;
            EventsSheet.Visibility = Visibility.Collapsed;
            PastEventsSheet.Visibility = Visibility.Collapsed;

            // Toggle appropriate sheet visibilities.
            SyncSheets(false);

            // Go to LessonInfo page.
            PagesManager.Instance.ChangePage(PageType.LessonInfo);
        }

        /// <summary>
        /// Go back to the previous screen
        /// </summary>
        private void GoToPreviousScrollViewer(Lesson lesson)
        {
            // Collapsed first so that, if the remembered sheet is EdifyTeacherSheet itself,
            // DisplaySheet shows it again and scrolls it to the top.
            EdifyTeacherSheet.Visibility = Visibility.Collapsed;

            if (m_PreviousScrollViewer != null)
            {
                DisplaySheet(m_PreviousScrollViewer);
            }
            else
            {
                // don't already have a previous scrollviewer, show lessons page
                DisplaySheet(LessonsSheet);
            }

            // Change page to the previous page in queue.
            PagesManager.Instance.GoPrevious();
        }

        /// <summary>
        /// Called when the current foreground page is changed in PagesManager.
        /// This allows us to force the lesson info page to become active when a
        /// conditional requirement is made (e.g. Clicking the most recent package
        /// lesson in the HomePage)
        /// </summary>
        /// <param name="open">Page that should be opened</param>
        /// <param name="closed">Page that should become closed</param>
        private void OnPageChanged(PageType open, PageType closed)
        {
            // Pages with no toggle, such as LessonInfo, leave the toggles unchanged. The closed
            // page is cleared after the open one is set, so if both are the same page its toggle
            // ends unchecked.
            switch (open)
            {
                case PageType.Home:
                    HomeToggle.IsChecked = true;
                    break;

                case PageType.EdifyLibrary:
                    EdifyLibraryToggle.IsChecked = true;
                    break;

                case PageType.EdifyTeacher:
                    EdifyTeacherToggle.IsChecked = true;
                    break;

                case PageType.MyLibrary:
                    MyLibraryToggle.IsChecked = true;
                    break;

                case PageType.ReleaseNotes:
                    UpdatesToggle.IsChecked = true;
                    break;

                case PageType.Events:
                    EventsToggle.IsChecked = true;
                    break;

                case PageType.PastEvents:
                    PastEventsToggle.IsChecked = true;
                    break;
            }

            switch (closed)
            {
                case PageType.Home:
                    HomeToggle.IsChecked = false;
                    break;

                case PageType.EdifyLibrary:
                    EdifyLibraryToggle.IsChecked = false;
                    break;

                case PageType.EdifyTeacher:
                    EdifyTeacherToggle.IsChecked = false;
                    break;

                case PageType.MyLibrary:
                    MyLibraryToggle.IsChecked = false;
                    break;

                case PageType.ReleaseNotes:
                    UpdatesToggle.IsChecked = false;
                    break;

                case PageType.Events:
                    EventsToggle.IsChecked = false;
                    break;

                case PageType.PastEvents:
                    PastEventsToggle.IsChecked = false;
                    break;
            }
        }

        #endregion UI Element Handling

        #region Collection Methods

        /// <summary>
        /// Initialize main page sheets
        /// </summary>
        public void InitSheets()
        {
            // Resets the navigation to Home with every other toggle cleared, including the Past
            // Events sub-toggle.
            HomeToggle.IsChecked = true;
            EdifyTeacherToggle.IsChecked = false;
            MyLibraryToggle.IsChecked = false;
            EdifyLibraryToggle.IsChecked = false;
            UpdatesToggle.IsChecked = false;
            EventsToggle.IsChecked = false;
            PastEventsToggle.IsChecked = false;
            PagesManager.Instance.ChangePage(PageType.Home);

            m_Logger.Information("InitSheets - Main page sheets initialized!");
        }

        /// <summary>
        /// Sync sheets for the corresponding toggles.
        /// </summary>
        /// <param name="updateSheetVisibility">(Optional) Whether to include sheet visibility in the syncing</param>
        public void SyncSheets(bool updateSheetVisibility = true)
        {
            // Sub-toggle syncing runs before the sheets so that a Past Events check cleared by
            // SyncEventsToggles also hides PastEventsSheet in the same pass.
            SyncMyLibraryToggles();
            SyncEdifyLibraryToggles();
            SyncEventsToggles();

            SyncSheet(HomeToggle, HomeSheet, updateSheetVisibility);
            SyncSheet(EdifyTeacherToggle, EdifyTeacherSheet, updateSheetVisibility);
            SyncSheet(MyLibraryToggle, ProjectsSheet, updateSheetVisibility);
            SyncSheet(EdifyLibraryToggle, LessonsSheet, updateSheetVisibility);
            SyncSheet(UpdatesToggle, UpdatesSheet, updateSheetVisibility);
            SyncSheet(EventsToggle, EventsSheet, updateSheetVisibility);
            SyncSheet(PastEventsToggle, PastEventsSheet, updateSheetVisibility);

            // EventInfoSheet is hidden on every sync, whatever toggle is checked.
            EventInfoSheet.Visibility = Visibility.Hidden;
            // Recomputed on every sync, so a change in licence status shows up on the next toggle
            // click.
            UnlicencedSheet.Visibility = Data.Instance.IsLicenced ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Sync specific sheet.
        /// </summary>
        /// <param name="toggle">Toggle button</param>
        /// <param name="sheet">Sheet</param>
        /// <param name="updateSheetVisibility">(Optional) Whether to sync sheet visibility</param>
        private void SyncSheet(
            ToggleButton toggle, UIElement sheet,
            bool updateSheetVisibility)
        {
            if (sheet != null)
            {
                // The toggle's fill and sub-toggles are updated even when sheet visibility is left
                // alone.
                var isChecked = SyncToggleAndGetStatus(toggle);
                if (updateSheetVisibility)
                {
                    // Without a licence every sheet is collapsed, so the unlicensed sheet below is
                    // the only content shown.
                    if (isChecked && Data.Instance.IsLicenced)
                    {
                        DisplaySheet(sheet);
                    }
                    else
                    {
                        sheet.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        /// <summary>
        /// Display a single sheet scrollviewer.
        /// </summary>
        /// <param name="sheet">Scroll viewer to display</param>
        private void DisplaySheet(ScrollViewer sheet)
        {
            // Every time a sheet is shown it starts scrolled to the top, so scroll position is not
            // kept between switches.
            sheet.Visibility = Visibility.Visible;
            sheet.ScrollToTop();
        }

        /// <summary>
        /// Display a single sheet by type.
        /// </summary>
        /// <param name="sheet">Sheet object</param>
        private void DisplaySheet(UIElement sheet)
        {
            sheet.Visibility = Visibility.Visible;
            var scrollViewer = sheet as ScrollViewer;
            if (scrollViewer != null)
            {
                scrollViewer.ScrollToTop();
            }
        }

        /// <summary>
        /// Sync expandable toggles.
        /// </summary>
        private void SyncExpandableToggles()
        {
            SyncToggleAndGetStatus(MyLibraryToggle);
            SyncToggleAndGetStatus(EdifyLibraryToggle);
            SyncToggleAndGetStatus(EventsToggle);
        }

        /// <summary>
        /// Sync given toggle and return its checked status.
        /// </summary>
        /// <param name="toggle">Toggle button</param>
        /// <returns>Whether toggle is checked</returns>
        private static bool SyncToggleAndGetStatus(ToggleButton toggle)
        {
            // A missing toggle counts as unchecked and changes nothing.
            if (toggle == null)
            {
                return false;
            }

            // An indeterminate (null) state counts as unchecked.
            var isChecked = toggle.IsChecked ?? false;

            // The search finds a Rectangle only once the toggle's template is in the visual tree.
            // Before that it returns null and the fill is left alone.
            var child = GetChildRectangleElement(toggle);
            if (child != null)
            {
                // The brush is read from the first merged dictionary of the shared resource file.
                // The key must stay in that dictionary, and the cast fails if it stops being a
                // SolidColorBrush.
                var background = (SolidColorBrush) ResourceDictionary.MergedDictionaries[0]["InteractiveBg1Brush"];
                child.Fill = isChecked ? Brushes.White : background;
            }

            // Sub-toggles are found by name: a Grid named "<ToggleName>_SubToggles" is shown only
            // while its toggle is checked. In the XAML only EventsToggle has one.
            if (toggle.FindName($"{toggle.Name}_SubToggles") is Grid toggleSubToggles)
            {
                toggleSubToggles.Visibility = isChecked ? Visibility.Visible : Visibility.Collapsed;
            }

            return isChecked;
        }

        /// <summary>
        /// Sync My Library toggles.
        /// </summary>
        private void SyncMyLibraryToggles()
        {
            SyncToggleAndGetStatus(MyLibraryToggle);
        }

        /// <summary>
        /// Sync Edify Library toggles.
        /// </summary>
        private void SyncEdifyLibraryToggles()
        {
            SyncToggleAndGetStatus(EdifyLibraryToggle);
        }

        /// <summary>
        /// Sync Events toggles if necessary.
        /// </summary>
        private void SyncEventsToggles()
        {
            if (!SyncToggleAndGetStatus(EventsToggle))
            {
                // PastEventsToggle is in its own radio group and is not cleared when another main
                // toggle is picked, so it is cleared here whenever Events is unchecked.
                PastEventsToggle.IsChecked = false;
            }
        }

        #endregion Collection Methods

        /// <summary>
        /// Handle the vertical scrolling speed per scrollable element
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event arguments</param>
        private void HandleScrollSpeed(object sender, MouseWheelEventArgs e)
        {
            try
            {
                if (!(sender is DependencyObject dx))
                {
                    return;
                }

                var scrollViewer = Extensions.GetScrollViewer(dx) as ScrollViewer;
                if (scrollViewer != null)
                {
                    const double scrollSpeed = 2;
                    // Converts the wheel delta to pixels at a third of its size: one 120-unit
                    // notch moves 120 * 2 / 6 = 40 pixels. A negative delta (wheel toward the
                    // user) raises the offset and scrolls down. The result is clamped below at 0
                    // and above at ExtentHeight.
                    var offset = scrollViewer.VerticalOffset - e.Delta * scrollSpeed / 6;
                    if (offset < 0)
                    {
                        scrollViewer.ScrollToVerticalOffset(0);
                    }
                    else if (offset > scrollViewer.ExtentHeight)
                    {
                        scrollViewer.ScrollToVerticalOffset(scrollViewer.ExtentHeight);
                    }
                    else
                    {
                        scrollViewer.ScrollToVerticalOffset(offset);
                    }
                    // Marking the event handled stops the ScrollViewer's own wheel handling, so
                    // the step is not applied a second time.
                    e.Handled = true;
                }
                else
                {
                    const string scrollSpeedError =
                        "ScrollSpeed Attached Property is not attached to an element containing a ScrollViewer.";
                    m_Logger.Error($"{nameof(HandleScrollSpeed)} - {scrollSpeedError}");
                    // This throw is caught by the catch below, so it never leaves the handler.
                    // e.Handled stays false, so the default wheel scrolling still runs.
                    throw new NotSupportedException(scrollSpeedError);
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error($"{nameof(HandleScrollSpeed)} - Error while handling scroll speed {ex}");
            }
        }

        #endregion PRIVATE METHODS
    }
}
