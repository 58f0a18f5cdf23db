using System;
using System.Windows;

namespace ZenneNo
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hidden keeps layout space, and both pages share one grid cell, so one page simply covers
		/// the other.
		/// </summary>
		public void ShowLoginPage()
		{
			LoginPage.Visibility = Visibility.Visible;
			MainPage.Visibility = Visibility.Hidden;
		}

		public void ShowMainPage()
		{
			LoginPage.Visibility = Visibility.Hidden;
			MainPage.Visibility = Visibility.Visible;
		}

        /// <summary>
        /// Starts on the main page; the login page stays hidden until ShowLoginPage is called.
        /// </summary>
        private void MainWindow_OnInitialized(object sender, EventArgs e)
        {
            ShowMainPage();
        }
	}
}
