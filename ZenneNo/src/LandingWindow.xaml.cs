using System;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using ZenneNo.Utilities;
using Serilog;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for LandingWindow.xaml
    /// </summary>
    public partial class LandingWindow
    {
        [SuppressMessage("ReSharper", "InconsistentNaming")]
        private readonly ILogger m_Logger;

        /// <summary>
        /// m_Logger must be assigned before InitializeComponent, because OnInitialized runs inside
        /// it and ShowLandingPage writes to the logger.
        /// </summary>
        public LandingWindow()
        {
            m_Logger = Logger.LauncherLoggerFactory.GetLogger<LandingWindow>();
            InitializeComponent();
        }

        /// <summary>
        /// Switches pages, hiding the LandingPage and showing the LoadingPage, on the LandingWindow
        /// </summary>
        public void ShowLoadingPage()
        {
            LoadingPage.Visibility = Visibility.Visible;
            LandingPage.Visibility = Visibility.Collapsed;
        }
        
        #region Base overrides

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Enable app shutdown on window close
            Data.ShutdownOnClose = true;
        }

        /// <summary>
        /// The sign-in view is closed before the base handlers and the shutdown run, so it is gone
        /// before ExitApp is reached.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            // Close Auth0 window (if open)
            Auth0Handler.Instance.CloseAuth0Window();

            base.OnClosing(e);

            // Shut down app on window close
            if (Data.ShutdownOnClose)
                Data.Instance.ExitApp();
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);

            // When offline, only the popup is shown; both pages keep the visibility set in XAML
            // instead of being switched.
            if (Shared.Data.LauncherSettings.IsOfflineInstallation())
                Data.Instance.ShowPopup("You are offline.\nMake sure to use the online version!");
            else
                ShowLandingPage();
        }

        private void ShowLandingPage()
        {
            m_Logger.Information("ShowLandingPage - Showing landing page...");

            // Switch pages: Hide the loading page and show landing page
            LoadingPage.Visibility = Visibility.Collapsed;
            LandingPage.Visibility = Visibility.Visible;
        }

        #endregion
        
    }
}
