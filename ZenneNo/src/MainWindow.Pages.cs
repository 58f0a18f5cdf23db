using System;
using System.Windows;

namespace ZenneNo
{
	public partial class MainWindow : Window
	{
		/// <summary>
		/// Sign-in lives in the landing window, which replaces this one.
		/// </summary>
		public void ShowLoginPage()
		{
			Data.OpenLandingWindow(this);
		}

		public void ShowMainPage()
		{
			MainPage.Visibility = Visibility.Visible;
		}

        /// <summary>
        /// Starts on the main page; ShowLoginPage leaves it for the landing window.
        /// </summary>
        private void MainWindow_OnInitialized(object sender, EventArgs e)
        {
            ShowMainPage();
        }
	}
}
