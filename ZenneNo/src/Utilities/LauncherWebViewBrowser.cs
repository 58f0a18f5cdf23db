/*
 * Provides the OIDC client's IBrowser by hosting a WebView in a WPF window. InvokeAsync shows the
 * window, navigates to the start URL and returns a task. The task completes with the full URL when
 * navigation reaches the end URL, or with UserCancel if the window closes first. CloseWindow lets
 * outside code close the window.
 */
using IdentityModel.OidcClient.Browser;
using Microsoft.Toolkit.Wpf.UI.Controls;
using Serilog;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using ZenneNo.Logger;

namespace ZenneNo.Utilities
{
	class LauncherWebViewBrowser : IBrowser
	{
		private readonly Func<Window> m_WindowFactory;
		private readonly bool m_ShouldCloseWindow;
		/// <summary>
		/// Static, and set only by InitWindow. CloseWindow therefore acts on the most recently
		/// created default window, whichever instance created it.
		/// </summary>
		private static Window m_WebViewWindow;
		private ILogger m_Logger;
		

		public LauncherWebViewBrowser(Func<Window> windowFactory, bool shouldCloseWindow = true)
		{
			m_WindowFactory = windowFactory;
			m_ShouldCloseWindow = shouldCloseWindow;
		}

		public LauncherWebViewBrowser() : this(() => InitWindow(), true)
		{
			m_Logger = LauncherLoggerFactory.GetLogger<LauncherWebViewBrowser>();
		}

		private static Window InitWindow()
		{
			Window window = new Window
			{
				Name = "EdifyWebAuthentication",
				Title = "Edify Hub",
				Width = 1300,
				Height = 800,
				WindowStartupLocation = WindowStartupLocation.CenterScreen
			};

			m_WebViewWindow = window;

			return window;
		}

		public Task<BrowserResult> InvokeAsync(BrowserOptions options, CancellationToken cancellationToken = new CancellationToken())
		{
			var tcs = new TaskCompletionSource<BrowserResult>();

			var wnd = m_WindowFactory();
			var webView = new WebViewCompatible();
			wnd.Content = webView;

			webView.NavigationStarting += (sender, e) =>
			{
				// A prefix match, so any URL that begins with EndUrl, query string included, ends
				// the flow and becomes the Response.
				if (e.Uri.AbsoluteUri.StartsWith(options.EndUrl))
				{
					tcs.SetResult(new BrowserResult
					{
						ResultType = BrowserResultType.Success,
						Response = e.Uri.ToString()
					});

					if (m_ShouldCloseWindow)
						wnd.Close();
					else
						wnd.Content = null;
				}
			};

			wnd.Closing += (sender, e) =>
			{
				webView.Dispose();

				// Closing also fires after the success path calls Close. The task is already
				// complete by then, so SetResult never runs twice.
				if (!tcs.Task.IsCompleted)
					tcs.SetResult(new BrowserResult { ResultType = BrowserResultType.UserCancel });
			};

			wnd.Show();
			webView.Navigate(options.StartUrl);
			Data.ShutdownOnClose = false;

			return tcs.Task;
		}

		public void CloseWindow()
		{
			try
			{
				m_WebViewWindow?.Close();
			}
			catch (Exception error)
			{
				m_Logger.Error($"{nameof(CloseWindow)} - {error}");
			}
		}
	}
}
