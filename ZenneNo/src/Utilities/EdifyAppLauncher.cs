/*
 * Starts or finds an external application process and ties the launcher window to its lifetime.
 * Run and SearchForRunningEdifyApp both pass the process to WatchProcess, which subscribes to its
 * exit, minimises the first application window and sets IsAppRunning. On exit, the window is
 * restored and the access token is checked again; if it is valid, projects are refreshed.
 */
using ZenneNo.Localisation;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;

namespace ZenneNo.Utilities
{
	public class EdifyAppLauncher
	{
		private const int SW_RESTORE = 9;

		[DllImport("User32.dll")]
		private static extern bool ShowWindowAsync(HandleRef hWnd, int nCmdShow);
		[DllImport("User32.dll")]
		private static extern bool SetForegroundWindow(IntPtr hWnd);

		public static bool IsAppRunning { get; private set; } = false;

		public static void Run(string exe, string parameters)
		{
			if(!Data.Instance.IsOnlineInstallation)
			{
				// For example, parameters "-a" become "-a /offline" when the installation is not
				// online.
				parameters += " /offline";
			}

			WatchProcess(Process.Start(exe, parameters));
		}

		public static void SearchForRunningEdifyApp(List<ZenneNo.Shared.Versions.Application> apps)
		{
			foreach (var app in apps)
			{
				var exeName = Path.GetFileNameWithoutExtension(app.ExecutablePath);

				// Skips an app whose executable has the current process's name, so the launcher
				// does not attach to itself.
				if (exeName == Process.GetCurrentProcess().ProcessName)
					continue;

				var processes = Process.GetProcessesByName(exeName);
				// Only the first process of the first matching app is watched and brought forward;
				// the search then stops.
				if (processes.Length != 0)
				{
					Process process = processes[0];
					WatchProcess(process);
					// SW_RESTORE un-minimises the window, and then SetForegroundWindow gives it
					// focus.
					ShowWindowAsync(new HandleRef(null, process.MainWindowHandle), SW_RESTORE);
					SetForegroundWindow(process.MainWindowHandle);
					return;
				}
			}
		}

		private static void WatchProcess(Process process)
		{
			process.EnableRaisingEvents = true;
			process.Exited += new EventHandler(OnLessonCreatorExited);

			Mouse.OverrideCursor = Cursors.Wait;
			// Blocks the calling thread for one second under a wait cursor, then minimises the
			// window.
			System.Threading.Thread.Sleep(1000);
			if (Application.Current.Windows[0] != null)
			{
				Application.Current.Windows[0].WindowState = WindowState.Minimized;
			}
			Mouse.OverrideCursor = null;

			IsAppRunning = true;
		}

		private static void OnLessonCreatorExited(object sender, EventArgs e)
		{
			// Exited is raised off the UI thread, so the window changes are sent through the
			// dispatcher.
			Application.Current.Dispatcher.Invoke(async () =>
			{
				if(Application.Current.Windows[0] != null)
				{
					Application.Current.Windows[0].WindowState = WindowState.Normal;
					Application.Current.Windows[0].Activate();
				}

				if (await Auth0Handler.Instance.CheckAccessTokenExpiry())
				{
					Data.Instance.RefreshProjects(true);
				}
			});

			IsAppRunning = false;
		}
	}
}
