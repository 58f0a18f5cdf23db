using System;
using System.ComponentModel;
using System.Windows;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        #region Base overrides

        protected override void OnContentRendered(EventArgs e)
        {
            base.OnContentRendered(e);

            // Enable app shutdown on window close
            Data.ShutdownOnClose = true;
        }

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);

            // Shut down app on window close
            if (Data.ShutdownOnClose)
                Data.Instance.ExitApp();
        }

        /// <summary>
        /// Runs inside InitializeComponent, so MainPage is already connected. Projects load before
        /// base raises Initialized, so its handlers see them; sheets are initialised before the
        /// first sync.
        /// </summary>
        protected override void OnInitialized(EventArgs e)
        {
            // Load saved projects
            Data.LoadProjects(Data.Instance);
            
            base.OnInitialized(e);

            // Initialise sheets
            MainPage.InitSheets();

            // Sync sheets on start
            MainPage.SyncSheets(true);
        }
        #endregion
    }
}
