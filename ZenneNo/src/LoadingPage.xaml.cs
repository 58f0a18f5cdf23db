/*
 * Shows a loading screen until lesson image setup has finished, then displays 100%, pauses half a
 * second and asks Data to open the main window. Event subscriptions wait until the control has
 * loaded, so the page can find its host window. They are removed when a hosting LandingWindow
 * starts closing. Completion can come from the data event, or from a check made each time the page
 * opens, which covers setup that finished earlier.
 */
using ZenneNo.Logger;
using Serilog;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace ZenneNo
{
    public partial class LoadingPage : UserControl
    {
        private readonly ILogger m_Logger;

        public LoadingPage()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<LoadingPage>();

            // Subscribing from Loaded rather than here matters because Window.GetWindow can only
            // find the host once the control sits in a window's tree.
            Loaded += LoadingPage_OnLoaded;

            InitializeComponent();
        }

        private void LoadingPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            SubscribeEvents();

            // The page may have been opened before it loaded and subscribed
            if (PagesManager.Instance.CurrentPage == PageType.InitLoading)
            {
                OnOpen();
            }
        }

        private void LandingWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            UnsubscribeEvents();
        }

        private void SubscribeEvents()
        {
            Data.Instance.LessonImagesSetupFinished += Data_OnLessonImagesSetupFinished;
            PagesManager.Instance.OnChangePage += OnPageOpened;

            // Unsubscribing is tied to this window's Closing event, so it happens only when the
            // host is a LandingWindow.
            if (Window.GetWindow(this) is LandingWindow landingWindow)
            {
                landingWindow.Closing += LandingWindow_Closing;
            }
        }

        private void UnsubscribeEvents()
        {
            Data.Instance.LessonImagesSetupFinished -= Data_OnLessonImagesSetupFinished;
            PagesManager.Instance.OnChangePage -= OnPageOpened;

            if (Window.GetWindow(this) is LandingWindow landingWindow)
            {
                landingWindow.Closing -= LandingWindow_Closing;
            }
        }

        private void OnPageOpened(PageType opened, PageType closed)
        {
            // The handler gets both ends of a page change, so this page reacts whether it is the
            // one being shown or the one being left.
            if (opened == PageType.InitLoading)
            {
                OnOpen();
            }
            else if (closed == PageType.InitLoading)
            {
                OnClose();
            }
        }

        /// <summary>
        /// The lessons may have finished loading before this page opened, and then no finished
        /// event is coming: move on at once.
        /// </summary>
        private void OnOpen()
        {
            if (!Data.Instance.ImagesLoading)
            {
                Data_OnLessonImagesSetupFinished();
            }
        }

        private void OnClose()
        {
        }

        private async void Data_OnLessonImagesSetupFinished()
        {
            // A hidden page ignores the finished event, so only the visible loading page moves on
            // to the main window.
            if (Visibility == Visibility.Visible)
            {
                m_Logger.Information("Data_OnLessonImagesSetupFinished - Lesson images setup has finished, closing loading page and going to main window...");
                LoadingText.Text = "100%";

                // The pause lets the 100% text render before the page is replaced.
                await Task.Delay(500);
                
                Data.OpenMainWindow(this);
            }
        }
    }
}
