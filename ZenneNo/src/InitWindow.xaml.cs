using System;
using System.ComponentModel;
using System.Windows;

namespace ZenneNo
{
    /// <summary>
    /// Interaction logic for InitWindow.xaml
    /// </summary>
    public partial class InitWindow : Window
    {
        public InitWindow()
        {
            InitializeComponent();
        }

        #region Base overrides

        /// <summary>
        /// The shared shutdown flag is set only after first render; a close before then exits only
        /// if another window has already set it.
        /// </summary>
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
        
        #endregion
    }
}
