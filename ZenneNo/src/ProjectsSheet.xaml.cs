/*
 * Drives the library page of the launcher, a WPF control that shows local and online lessons
 * through radio-button sections. The constructor subscribes to events on shared singletons
 * (Data.Instance, PagesManager, LessonsHandler) and removes those handlers when the host window
 * closes. Opening the page attaches file-system watcher handlers and resets the view to the All
 * section. Closing the page detaches them and clears the downloadable list. Each section click
 * hides or shows headers and hint bars, then calls Refresh. Refresh starts an online fetch of the
 * account's lessons and re-syncs which views are visible. An upload counter bound to
 * UploadCountText reports usage against the licence limit.
 */
using Auth0.OidcClient;
using SyviZa;
using ZenneNo.Localisation;
using ZenneNo.Logger;
using ZenneNo.Shared;
using ZenneNo.Utilities;
using Microsoft.Win32;
using Serilog;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for ProjectsSheet.xaml
    /// </summary>
    public partial class ProjectsSheet : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Uploaded count from the last OnOwnLessonsFetched call; stays zero until the first fetch
        /// arrives.
        /// </summary>
        private int m_NumberOfLessonsUploaded;
        /// <summary>
        /// Licence upload limit read at the same time as the count; SetPopUpThresholdText uses both
        /// fields.
        /// </summary>
        private int m_LimitOfLessonsToUpload;
        private ILogger m_Logger;

        public ProjectsSheet()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<ProjectsSheet>();

            InitializeComponent();

            // Runs after InitializeComponent because it sets named XAML elements that only exist
            // once the component is initialised.
            SetupLessonUploadLimitUI();

            // Both Data events are removed again in OnWindowClosed; any new subscription here
            // needs a matching removal there.
            Data.Instance.LibraryUpdateRequested += LibraryScreenUpdateRequested;
            Data.Instance.ProjectsRefreshed += RefreshProjects;

            // Page changes drive OnOpen/OnClose, which attach and detach the file-system watcher
            // handlers.
            PagesManager.Instance.OnChangePage += OnPageOpened;

            // Static section titles are bound to translations, so they follow language changes
            // without code here.
            PrivateSectionTitle.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation("Launcher_MyLibrary_PrivateLessons"));
            StandaloneSectionTitle.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation("Launcher_MyLibrary_StandaloneLessons"));

            // The dynamic bars stay hidden until a Private or Standalone click shows one of them.
            DynamicNoLessonsBar.Visibility = Visibility.Hidden;
            DynamicNoLessonCreatorBar.Visibility = Visibility.Hidden;
            DynamicNoProjectsBar.Visibility = Visibility.Hidden;

            // These sources outlive the sheet and hold it, so it leaves them when its window closes
            Loaded += (sender, e) => Window.GetWindow(this).Closed += OnWindowClosed;
        }

        /// <summary>
        /// Removing listeners as they aren't being removed upon destruction.
        /// </summary>
        private void OnWindowClosed(object sender, EventArgs e)
        {
            Data.Instance.LibraryUpdateRequested -= LibraryScreenUpdateRequested;
            Data.Instance.ProjectsRefreshed -= RefreshProjects;

            PagesManager.Instance.OnChangePage -= OnPageOpened;
            // The LessonsHandler handler is only added when the upload limit applies; removing a
            // handler that was never added is a no-op in C#, so this line is harmless either way.
            LessonsHandler.OnOwnLessonsFetched -= LessonsHandler_OnOwnLessonsFetched;
        }

        #region On Page Opened/Closed

        /// <summary>
        /// When there is no watcher, the page simply gets no live file updates while open; the
        /// unsubscribe below has the same null guard.
        /// </summary>
        private void SubscribeToFileSystemWatcher()
        {
            if (Data.Instance.EdifyFileSystemWatcher == null)
            {
                return;
            }

            Data.Instance.EdifyFileSystemWatcher.Created += OnCreated;
            Data.Instance.EdifyFileSystemWatcher.Deleted += OnDeleted;
            Data.Instance.EdifyFileSystemWatcher.Renamed += OnRenamed;
        }

        private void UnsubscribeFromFileSystemWatcher()
        {
            if (Data.Instance.EdifyFileSystemWatcher == null)
            {
                return;
            }

            Data.Instance.EdifyFileSystemWatcher.Created -= OnCreated;
            Data.Instance.EdifyFileSystemWatcher.Deleted -= OnDeleted;
            Data.Instance.EdifyFileSystemWatcher.Renamed -= OnRenamed;
        }

        /// <summary>
        /// Each watcher callback only forwards paths to Data, which decides whether the path
        /// belongs to a project.
        /// </summary>
        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            Data.Instance.CheckProjectCreated(e.FullPath);
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            Data.Instance.CheckProjectDeleted(e.FullPath);
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            Data.Instance.CheckProjectRenamed(e.OldFullPath, e.FullPath);
        }

        /// <summary>
        /// The opened page is tested first, so when MyLibrary is the page being opened, OnClose is
        /// not reached in the same call.
        /// </summary>
        private void OnPageOpened(PageType opened, PageType closed)
        {
            if (opened == PageType.MyLibrary)
            {
                OnOpen();
            }
            else if (closed == PageType.MyLibrary)
            {
                OnClose();
            }
        }

        private void OnOpen()
        {
            // The watcher is attached before the view reset, so files created while the page
            // rebuilds are still reported.
            SubscribeToFileSystemWatcher();

            MessageBoxes.ClearMessages();
            LibraryScreenUpdateRequested();
        }

        private void OnClose()
        {
            UnsubscribeFromFileSystemWatcher();

            // The online-only entries are dropped on close and rebuilt by the next Refresh.
            Data.Instance.ClearDownloadableProjects();
            LessonsHandler.ResetSelection();
            LessonCodeInputBox.Text = string.Empty;
        }

        /// <summary>
        /// Sets the radio state by hand and then calls the All handler directly. The handler
        /// ignores its sender and args, so null is passed for both.
        /// </summary>
        private void LibraryScreenUpdateRequested()
        {
            AllToggle.IsChecked = true;
            PrivateToggle.IsChecked = false;
            StandaloneToggle.IsChecked = false;
            SharedToggle.IsChecked = false;
            AllLessons_OnClick(null, null);
        }

        private void RefreshProjects()
        {
            // Dispatcher.Invoke runs Refresh synchronously on the UI thread, so this handler can
            // be called from any thread while Refresh still touches controls safely.
            Application.Current.Dispatcher.Invoke(() =>
            {
                Refresh();
            });
        }

        private void Refresh()
        {
            // The task isn't awaited, so SyncView runs before the online list has been rebuilt. A
            // failure is logged when the task ends.
            RefreshDownloadableProjectsAsync().ContinueWith(task => m_Logger.Error($"{nameof(RefreshDownloadableProjectsAsync)} - {task.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
            // SyncView only reads the toggles, so the visibility update happens at once regardless
            // of the fetch.
            SyncView();
        }

        #endregion

        #region Toggle Buttons

        /// <summary>
        /// Button "All" is clicked.
        /// </summary>
        private void AllLessons_OnClick(object sender, RoutedEventArgs e)
        {
            // The upload-threshold popup is shown only in the All and Private sections; the other
            // section handlers collapse it.
            ThresholdPopupContainer.Visibility = Visibility.Visible;

            // StandaloneView goes back to row 5 here because the Standalone section moves it to
            // row 2.
            ResetLessonView();
            DisableDynamicSection();

            Refresh();
        }

        /// <summary>
        /// Button "Private" is clicked.
        /// </summary>
        private void PrivateLessons_OnClick(object sender, RoutedEventArgs e)
        {
            ThresholdPopupContainer.Visibility = Visibility.Visible;

            // ChangeSectionHeader hides every hint bar first, so the checks below start from a
            // clean state.
            ChangeSectionHeader("Launcher_MyLibrary_PrivateLessons");

            // A missing lesson creator takes priority; the exemplar-projects bar is shown only
            // when the creator is installed.
            if(Data.Instance.LessonCreatorNotInstalled)
            {
                DynamicNoLessonCreatorBar.Visibility = Visibility.Visible;
            }
            else if(Data.Instance.ShowExemplarProjectsMessage)
            {
                DynamicNoProjectsBar.Visibility = Visibility.Visible;
            }

            Refresh();
        }

        /// <summary>
        /// Button "Public" is clicked.
        /// </summary>
        private void PublicLessons_OnClick(object sender, RoutedEventArgs e)
        {
            ThresholdPopupContainer.Visibility = Visibility.Collapsed;

            ChangeSectionHeader("Launcher_MyLibrary_PublicLessons");

            Refresh();
        }

        /// <summary>
        /// Button "Standalone" is clicked.
        /// </summary>
        private void StandaloneLessons_OnClick(object sender, RoutedEventArgs e)
        {
            ThresholdPopupContainer.Visibility = Visibility.Collapsed;

            // Moves the standalone list up to row 2 while it is the only section shown;
            // AllLessons_OnClick restores row 5.
            StandaloneView.SetValue(Grid.RowProperty, 2);
            ChangeSectionHeader("Launcher_MyLibrary_StandaloneLessons");

            if (Data.Instance.ShowExemplarLessonsMessage)
            {
                DynamicNoLessonsBar.Visibility = Visibility.Visible;
            }

            Refresh();
        }

        /// <summary>
        /// Button "Shared" is clicked.
        /// </summary>
        private void SharedLessons_OnClick(object sender, RoutedEventArgs e)
        {
            ThresholdPopupContainer.Visibility = Visibility.Collapsed;

            // An empty key hides the dynamic title, since the shared section uses its own titles.
            ChangeSectionHeader("");

            Refresh();
        }

        #endregion

        #region Downloadable Projects

        /// <summary>
        /// Downloads all the owned projects from the account.
        /// </summary>
        private async Task RefreshDownloadableProjectsAsync()
        {
            // If the token check fails, the method returns without clearing anything, so the
            // previous downloadable list stays in place.
            if (!await Auth0Handler.Instance.CheckAccessTokenExpiry())
            {
                return;
            }

            SyviZa.Lessons.Data.GetLessonsResponse ownLessonResponse = await LessonsHandler.GetOwnLessonsAsync();

            // On a failed response the error is logged and the existing downloadable entries are
            // kept.
            if(!ownLessonResponse.Success)
            {
                m_Logger.Error($"RefreshDownloadableProjectsAsync - Error when getting all owned lessons : {ownLessonResponse.Message}");
                return;
            }

            // Cleared only after a successful response, so a failed call never leaves the list
            // empty.
            Data.Instance.ClearDownloadableProjects();

            System.Collections.ObjectModel.ObservableCollection<Project> localProjects = Data.Instance.Projects;
            // Entries are nullable structs; lesson.Value throws InvalidOperationException if an
            // entry is null.
            foreach (SyviZa.Lessons.Data.ResponseLesson? lesson in ownLessonResponse.Data)
            {
                SyviZa.Lessons.Data.ResponseLesson lessonResponse = lesson.Value;

                string lessonShareIdString = lessonResponse.ShareId.ToString();

                // Skips lessons already present locally by comparing share IDs as strings; local
                // projects with no Info never match. For example, a local project whose ShareID
                // equals this lesson's ShareId.ToString() suppresses the online copy.
                if (localProjects.FirstOrDefault(x => x.Info?.ShareID == lessonShareIdString) != null)
                {
                    continue;
                }

                // Builds a placeholder project that is known only online, with an empty bitmap
                // until the default thumbnail arrives.
                Project project = new Project
                {
                    Info = new Shared.SessionInfo
                    {
                        Title = lessonResponse.Name,
                        Description = lessonResponse.Description,
                        IsPublic = lessonResponse.IsPublic,
                        CreationDate = lessonResponse.Created.ToString(),
                        ShareID = lessonShareIdString,
                        ShareScope = lessonResponse.IsPublic ?
                            LessonShareScope.Public : LessonShareScope.Owner,
                    },
                    Thumbnail = new BitmapImage(),
                    NumAttachments = 0,
                    IsDownloadableProject = true,
                    IsLocallyAvailable = false,
                };

                // The callback replaces the thumbnail and may run after the project has already
                // been marked downloadable below.
                Data.Instance.EnvironmentThumbnailData.RequestDefaultThumbnail((BitmapImage thumbnail) =>
                {
                    project.Thumbnail = thumbnail;
                });

                Data.Instance.MarkProjectAsDownloadable(project);
            }
        }

        #endregion

        private void FavouriteLessons_OnClick(object sender, RoutedEventArgs e)
        {
            // Unlike the other sections, this handler does not start an online fetch; it only
            // re-syncs visibility.
            ChangeSectionHeader("Launcher_MyLibrary_FavouriteLessons");

            SyncView();
        }

        private void AddLessonCodeButton_Click(object sender, RoutedEventArgs e)
        {
            string lessonShareId = LessonCodeInputBox.Text;
            // Strips spaces anywhere in the code, so a pasted ID with stray spaces still parses as
            // a Guid.
            lessonShareId = lessonShareId.Replace(" ", "");

            MessageBoxes.ClearMessages();

            // Guid.TryParse accepts the usual Guid layouts, such as 32 hex digits with or without
            // hyphens or braces. Anything else is rejected with an in-page error.
            if (!Guid.TryParse(lessonShareId, out _))
            {
                MessageBoxes.AddMessage(MessageBox.MessageTypeEnum.ERROR, MessageBox.MessageScopeEnum.IN_PAGE, LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorAddingLesson_InvalidID"));
                return;
            }

            // The stripped text is used as typed for the duplicate check and the download, not a
            // reformatted Guid.
            if (Data.Instance.ProjectOfShareIdExists(lessonShareId))
            {
                MessageBoxes.AddMessage(MessageBox.MessageTypeEnum.ERROR, MessageBox.MessageScopeEnum.IN_PAGE, LocalisationManager.Instance.Translate("Launcher_Lesson_ErrorAddingLesson_AlreadyAdded"));
                return;
            }

            Data.Instance.DownloadProject(lessonShareId, null);
        }
        
        #region Styling Methods

        /// <summary>
        /// Resets the Lesson view to the original state.
        /// </summary>
        private void ResetLessonView()
        {
            StandaloneView.SetValue(Grid.RowProperty, 5);
        }

        /// <summary>
        /// Changes the Section Header in the Lesson view to "newHeader".
        /// Disables titles specific to sections.
        /// All messages are disabled also.
        /// </summary>
        private void ChangeSectionHeader(string newHeader)
        {
            // A null or empty key hides the dynamic title instead of binding it.
            if(!string.IsNullOrEmpty(newHeader))
            {
                DynamicSectionTitle.Visibility = Visibility.Visible;
                DynamicSectionTitle.SetBinding(TextBlock.TextProperty, LocalisationManager.Instance.BindTranslation(newHeader));
            }
            else
            {
                DynamicSectionTitle.Visibility = Visibility.Hidden;
            }

            // Hiding the static section titles and every hint bar here lets each section handler
            // show only the bar it needs afterwards.
            DisableSectionTitles();
            DisableAllMessages();
        }

        /// <summary>
        /// Disables Dynamic section of the view.
        /// All messages are disabled also.
        /// </summary>
        private void DisableDynamicSection()
        {
            DynamicSectionTitle.Visibility = Visibility.Hidden;
            // Hiding alone would keep the old translated header; clearing the text empties it as
            // well.
            DynamicSectionTitle.Text = string.Empty;

            EnableSectionTitles();
            DisableAllMessages();
            // The All view uses the static bars, while single sections use the Dynamic* bars.
            SyncMessages(NoLessonsBar, NoLessonCreatorBar, NoProjectsBar);
        }

        private void EnableSectionTitles()
        {
            PrivateSectionTitle.Visibility = Visibility.Visible;
            StandaloneSectionTitle.Visibility = Visibility.Visible;
        }

        private void DisableSectionTitles()
        {
            PrivateSectionTitle.Visibility = Visibility.Hidden;
            StandaloneSectionTitle.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Disable all messages.
        /// All messages are disabled.
        /// </summary>
        private void DisableAllMessages()
        {
            DisableMessages(NoLessonsBar, NoLessonCreatorBar, NoProjectsBar);
            DisableMessages(DynamicNoLessonsBar, DynamicNoLessonCreatorBar, DynamicNoProjectsBar);
        }

        private void DisableMessages(Grid noLessons, Grid noLessonCreator, Grid noProjects)
        {
            noLessons.Visibility = Visibility.Hidden;
            noLessonCreator.Visibility = Visibility.Hidden;
            noProjects.Visibility = Visibility.Hidden;
        }

        private void SyncMessages(Grid noLessons, Grid noLessonCreator, Grid noProjects)
        {
            // Always hides the static bars, whatever bars are passed in, before re-showing them
            // from Data flags.
            DisableMessages(NoLessonsBar, NoLessonCreatorBar, NoProjectsBar);

            // Creator-missing wins over exemplar projects. The exemplar-lessons bar is
            // independent, so two bars can be visible at once.
            if (Data.Instance.LessonCreatorNotInstalled)
            {
                noLessonCreator.Visibility = Visibility.Visible;
            }
            else if (Data.Instance.ShowExemplarProjectsMessage)
            {
                noProjects.Visibility = Visibility.Visible;
            }

            if (Data.Instance.ShowExemplarLessonsMessage)
            {
                noLessons.Visibility = Visibility.Visible;
            }
        }

        private void DisableSharedMessages()
        {
            NoOrganisationSharedBar.Visibility = Visibility.Hidden;
            NoPublicSharedBar.Visibility = Visibility.Hidden;
        }

        private void SyncSharedMessages()
        {
            // Collapsed removes the bars from layout, whereas DisableSharedMessages uses Hidden,
            // which keeps their space.
            NoOrganisationSharedBar.Visibility = Data.Instance.ShowNoOrganisationSharedMessage ? Visibility.Visible : Visibility.Collapsed;
            NoPublicSharedBar.Visibility = Data.Instance.ShowNoPublicSharedMessage ? Visibility.Visible : Visibility.Collapsed;

            // Notifies Data after the shared bars have been updated.
            Data.Instance.SharedChanged();
        }

        /// <summary>
        /// Checks which toggle is enabled and syncs the Projects Sheet to match.
        /// </summary>
        public void SyncView()
        {
            // The All toggle shows both lists. Otherwise each list follows its own toggle, so
            // Public or Shared collapses both. IsChecked.Value throws if a toggle is ever in the
            // null (indeterminate) state.
            if (AllToggle.IsChecked.Value)
            {
                SyncSheet(AllToggle, PrivateView);
                SyncSheet(AllToggle, StandaloneView);
            }
            else
            {
                SyncSheet(PrivateToggle, PrivateView);
                SyncSheet(StandaloneToggle, StandaloneView);
            }
            
            SyncSharedViewComponents();

            // Clears messages after every sync, so an in-page error does not survive a section
            // change.
            MessageBoxes.ClearMessages();
        }

        private string m_UploadCountText = string.Empty;
        public string UploadCountText
        {
            get { return m_UploadCountText; }
            set
            {
                m_UploadCountText = value;
                // Raising PropertyChanged is what pushes the new text to UploadedLessonsCount
                // through the binding set in BindUploadCountText.
                PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(nameof(UploadCountText)));
            }
        }

        /// <summary>
        /// Initialised with an empty delegate, so the event always has a handler.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Simple helper function for turning sheets visible/hidden based off if its selected.
        /// </summary>
        private static void SyncSheet(RadioButton toggle, UIElement sheet)
        {
            // A null sheet is ignored, so an element missing from the layout never throws here.
            if (sheet != null)
            {
                sheet.Visibility = toggle.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Sync sharing components.
        /// </summary>
        private void SyncSharedViewComponents()
        {
            SyncSheet(SharedToggle, LessonCodeEntry);
            SyncSheet(SharedToggle, OrganisationSharedTitle);
            SyncSheet(SharedToggle, OrganisationSharedView);
            SyncSheet(SharedToggle, PublicSharedTitle);
            // PublicSharedView is visible when either Public or Shared is checked. For example,
            // with Public checked it follows PublicToggle (visible), and with All checked it
            // follows SharedToggle (collapsed).
            SyncSheet(PublicToggle.IsChecked.Value ? PublicToggle : SharedToggle, PublicSharedView);

            // Leaving the shared section clears the typed code and hides its bars.
            if (!SharedToggle.IsChecked.Value)
            {
                // Reset input box value.
                LessonCodeInputBox.Text = string.Empty;
                DisableSharedMessages();

                return;
            }

            SyncSharedMessages();
        }
        #endregion

        private void LessonsSortBy_OptionChanged(object sender, SelectionChangedEventArgs e)
        {
            SortView(SortByCombobox.SelectedIndex);
        }

        /// <summary>
        /// Each combobox index maps straight to SortByProjectsIndex 0–3 before Data reorders. Any
        /// other index, such as -1 when nothing is selected, changes nothing.
        /// </summary>
        private void SortView(int index)
        {
            const int kSortByTitleNormalOrder = 0;
            const int kSortByTitleInverseOrder = 1;
            const int kSortByDateNormalOrder = 2;
            const int kSortByDateInverseOrder = 3;

            switch (index)
            {
                case kSortByTitleNormalOrder:
                    Data.Instance.SortByProjectsIndex = kSortByTitleNormalOrder;
                    Data.ProjectsOrdered();
                    break;

                case kSortByTitleInverseOrder:
                    Data.Instance.SortByProjectsIndex = kSortByTitleInverseOrder;
                    Data.ProjectsOrdered();
                    break;

                case kSortByDateNormalOrder:
                    Data.Instance.SortByProjectsIndex = kSortByDateNormalOrder;
                    Data.ProjectsOrdered();
                    break;

                case kSortByDateInverseOrder:
                    Data.Instance.SortByProjectsIndex = kSortByDateInverseOrder;
                    Data.ProjectsOrdered();
                    break;
            }
        }

        /// <summary>
        /// Listner for when the licence api fetches the total owned lesson count.
        /// </summary>
        private void LessonsHandler_OnOwnLessonsFetched(int uploadedLessons)
        {
            // With no upload limit the counter is left untouched, so both fields keep their
            // previous values.
            if (LessonsHandler.NoLimitLessonUpload)
            {
                return;
            }

            m_NumberOfLessonsUploaded = uploadedLessons;
            m_LimitOfLessonsToUpload = Data.Instance.LicenceInfo.Policies.Lessons.MaxLessonUploadCount;

            string inlineText = LocalisationManager.Instance.Translate("Launcher_UploadedLessonText");
            // For example, 3 uploaded with a limit of 5 gives the translated label followed by
            // "3/5".
            UploadCountText = $"{inlineText} {m_NumberOfLessonsUploaded}/{m_LimitOfLessonsToUpload}";

            // Must follow the two field assignments above, because the popup text is built from
            // them.
            SetPopUpThresholdText();

            // Three outcomes: above the limit shows red text and the crossed box, equal shows the
            // reached box, and below hides both. With a limit of 5, counts 6, 5 and 4 fall into
            // these three cases in that order.
            if (m_NumberOfLessonsUploaded > m_LimitOfLessonsToUpload)
            {
                UploadedLessonsCount.Foreground = new SolidColorBrush(Colors.Red);
                UploadThresholdReachedContainer.Visibility = Visibility.Collapsed;
                UploadThresholdCrossedContainer.Visibility = Visibility.Visible;
                m_Logger.Warning("LessonsHandler_OnOwnLessonsFetched - Max threshold of lesson upload has been crossed");
                return;
            }
            else if (m_NumberOfLessonsUploaded == m_LimitOfLessonsToUpload)
            {
                UploadedLessonsCount.Foreground = new SolidColorBrush(Colors.Black);
                UploadThresholdReachedContainer.Visibility = Visibility.Visible;
                UploadThresholdCrossedContainer.Visibility = Visibility.Collapsed;
                m_Logger.Warning("LessonsHandler_OnOwnLessonsFetched - Max threshold of lesson upload has been reached");
                return;
            }

            UploadedLessonsCount.Foreground = new SolidColorBrush(Colors.Black);
            UploadThresholdReachedContainer.Visibility = Visibility.Collapsed;
            UploadThresholdCrossedContainer.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Runs once from the constructor. When there is no limit, the counter is hidden and the
        /// fetch handler is never attached.
        /// </summary>
        private void SetupLessonUploadLimitUI()
        {
            UploadThresholdReachedContainer.Visibility = Visibility.Collapsed;
            UploadThresholdCrossedContainer.Visibility = Visibility.Collapsed;

            if (LessonsHandler.NoLimitLessonUpload)
            {
                UploadedLessonsCount.Visibility = Visibility.Collapsed;
                return;
            }

            UploadedLessonsCount.Visibility = Visibility.Visible;
            BindUploadCountText();
            // Placeholder shown until LessonsHandler reports the first count.
            UploadCountText = "Loading..";

            LessonsHandler.OnOwnLessonsFetched += LessonsHandler_OnOwnLessonsFetched;
        }

        private void BindUploadCountText()
        {
            // The binding source is this control, so only UploadCountText's setter changes what
            // the TextBlock shows.
            Binding uploadCountBinding = new Binding("UploadCountText")
            {
                Source = this,
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged,
            };

            BindingOperations.SetBinding(UploadedLessonsCount, TextBlock.TextProperty, uploadCountBinding);
        }

        private void SetPopUpThresholdText()
        {
            string message = LocalisationManager.Instance.Translate("Launcher_LessonUploadThresholdReachedWarning");

            // All three placeholders must be present. Otherwise both blocks get fallback text and
            // no contact link is appended.
            if (!message.Contains("$X") || !message.Contains("$Y") || !message.Contains("$Z"))
            {
                m_Logger.Error("SetPopUpThresholdText - Localised text of 'Launcher_LessonUploadThresholdReachedWarning' is incorrect, doesn't have $X or $Y or $Z");
                ThresholdReachedTextBlock.Text = "Error Text";
                ThresholdCrossedTextBlock.Text = "Error Text ";
                return;
            }
            
            message = message.Replace("$X", m_NumberOfLessonsUploaded.ToString());
            message = message.Replace("$Y", m_LimitOfLessonsToUpload.ToString());
            // $Z is one more than the excess over the limit, i.e. how many lessons must go to fall
            // below it. For example, 5 of 5 gives 1, and 7 of 5 gives 3.
            int remaining = m_NumberOfLessonsUploaded - m_LimitOfLessonsToUpload + 1;
            message = message.Replace("$Z", remaining.ToString());

            // Setting Text replaces any existing inlines, so repeated calls never stack links. The
            // trailing space separates the message from the underlined text added next.
            ThresholdReachedTextBlock.Text = message + " ";
            ThresholdCrossedTextBlock.Text = message + " ";

            string hyperlinkTextContent = LocalisationManager.Instance.Translate("Launcher_ContactToUpgradeLicence");

            // The same translated contact phrase is appended, underlined, to both blocks.
            ThresholdReachedTextBlock.Inlines.Add(new Underline(new Run(hyperlinkTextContent)));
            ThresholdCrossedTextBlock.Inlines.Add(new Underline(new Run(hyperlinkTextContent)));
        }

        private void ContactUs(object sender, MouseButtonEventArgs e)
        {
            // Opens the contact page through UrlHelper.
            UrlHelper.LaunchWebsite("contact");
        }
    }
}
