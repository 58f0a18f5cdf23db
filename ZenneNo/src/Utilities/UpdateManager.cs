/*
 * Downloads lesson files with one WebClient per lesson into the temp folder and reports progress
 * through static callbacks. When a download ends, an installer is run with /S and the lesson is
 * marked installed, or another downloaded file is started and the application shuts down. A
 * client-to-lesson dictionary is filled by UpdateLesson and emptied by the completion handler. A
 * shared 5-second timer checks connectivity while entries remain.
 */
using ZenneNo.Logger;
using ZenneNo.Shared;
using Serilog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace ZenneNo.Utilities
{
	public class UpdateManager
	{
		/// <summary>
		/// Keyed by client because the WebClient event handlers only receive the sender and look
		/// the lesson up here.
		/// </summary>
		private static Dictionary<WebClient, Lesson> dictionary = new Dictionary<WebClient, Lesson>();
		private static ILogger m_Logger = LauncherLoggerFactory.GetLogger<UpdateManager>();

		public static List<Lesson> UpdateLessons;

		/// <summary>
		/// Each callback starts as an empty lambda, so it can be invoked without subscribers.
		/// </summary>
		public static Action<Lesson> OnDownloadPermissionDeclined = (Lesson l) => { };
		public static Action<Lesson, float> OnPercentageUpdate = (Lesson l, float f) => { };
		public static Action<Lesson, float, float> OnBytesUpdate = (Lesson l, float f, float f2) => { };
		public static Action<Lesson> OnDownloadCompleted = (Lesson l) => { };
		public static Action<Lesson> OnDownloadCancelled = (Lesson l) => { };
		public static Action<Lesson> OnInternetConnectionError = (Lesson l) => { };

		private static DispatcherTimer m_InternetCheckTimer;

		public static async Task UpdateLesson(Lesson lesson)
		{
			try
			{
				lesson.IsUpdating = true;
				lesson.UpdateProgress = 0;
				InvokeProgressActions(lesson, 0, 0, 0);

				WebClient client = new WebClient();
				client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(Client_DownloadProgressChanged);
				client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(Client_DownloadFileCompleted);
				dictionary.Add(client, lesson);

				var uri = lesson.AppData.DownloadURL;
				// Example: a download URL ending in /lessons/setup.exe is saved as setup.exe in
				// the temp folder. The completion handler rebuilds this same path from the same
				// URL, so both must stay in step.
				string destinationFileName = Path.Combine(System.IO.Path.GetTempPath(), uri.Segments.Last());

				// One timer checks every download, so the one before it stops
				m_InternetCheckTimer?.Stop();
				m_InternetCheckTimer = new DispatcherTimer();
				m_InternetCheckTimer.Interval = TimeSpan.FromSeconds(5);
				m_InternetCheckTimer.Tick += CheckForInternetConnection;
				// A DispatcherTimer ticks on the dispatcher of the thread that created it, which
				// is where CheckForInternetConnection shows its popup.
				m_InternetCheckTimer.Start();

				await client.DownloadFileTaskAsync(uri, destinationFileName);
			}
			catch (WebException error)
			{
				m_Logger.Error($"{nameof(UpdateLesson)} - Error downloading lesson '{lesson.Title}' : {error}");

				// Only this lesson is told of the error here; other running downloads keep their
				// entries.
				m_InternetCheckTimer.Stop();
				OnInternetConnectionError?.Invoke(lesson);
			}
		}

		/// <summary>
		/// On a failed check, every lesson still downloading gets OnInternetConnectionError and the
		/// timer stops, so the popup appears once. The downloads themselves are not cancelled here.
		/// </summary>
		private static void CheckForInternetConnection(object sender, EventArgs e)
		{
			if(!UrlHelper.IsConnectedToInternet())
			{
				foreach (var keyPair in dictionary)
				{
					OnInternetConnectionError?.Invoke(keyPair.Value);
				}

				m_InternetCheckTimer.Stop();

				Data.Instance.ShowPopup("No internet connection!\nPlease check your internet connection and try again.", null, null);
			}
		}

		public static void CancelDownload(Lesson lesson)
		{
			// A lesson with no running download is ignored. CancelAsync leads to the completed
			// handler with e.Cancelled set, and that handler does the cleanup.
			if (!dictionary.ContainsValue(lesson))
				return;

			var key = dictionary.First(v => v.Value == lesson).Key;
			key.CancelAsync();
		}

		/// <summary>
		/// Handles cancelled, failed and finished downloads alike and always ends in the cleanup
		/// below. The installer branch awaits the process, so that cleanup waits for the installer
		/// to exit.
		/// </summary>
		private static async void Client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
		{
			var lesson = dictionary[(WebClient)sender];

			if (e.Cancelled)
			{
				m_Logger.Warning($"{nameof(Client_DownloadFileCompleted)} - Download file cancelled : {e}");
				OnDownloadCancelled?.Invoke(lesson);
			}
			else if (e.Error != null)
			{
				m_Logger.Error($"{nameof(Client_DownloadFileCompleted)} - Error downloading file : {e.Error}");
			}
			else
			{
				var uri = lesson.AppData.DownloadURL;
				var destinationFileName = Path.Combine(System.IO.Path.GetTempPath(), uri.Segments.Last());

				try
				{
					//Installer App
					if (!Data.IsEdifyHubLesson(lesson.AppData.Id))
					{
						Process p = Process.Start(destinationFileName, "/S");

						// Process.Start returns null when no new process is started; the lesson's
						// state is then left unchanged.
						if (p != null)
						{
							// The wait runs off the UI thread, so the window stays responsive
							await Task.Run(() => p.WaitForExit());

							m_Logger.Information($"{nameof(Client_DownloadFileCompleted)} -  Process exit code = {p.ExitCode}");

							lesson.IsUpdating = false;
							lesson.IsInstalled = true;
							lesson.HasUpdate = false;
							lesson.UpdateProgress = 0;
							OnDownloadCompleted(lesson);

							// The count returns to 0 when the lessons toggle is clicked.
							Data.Instance.NumNewLessons++;

							Data.Instance.RescanInstalled();
						}
					}
					//EdifyHub App
					else
					{
						Process p = Process.Start(destinationFileName);

						IntPtr windowHandle = p.MainWindowHandle;
						Application.Current.Shutdown();
					}
				}
				catch (Exception error)
				{
					// Any exception from starting or waiting on the file resets progress to 0 and
					// is reported through OnDownloadPermissionDeclined.
					m_Logger.Error($"{nameof(Client_DownloadFileCompleted)} - Error when downloading file '{lesson.Title}' : {error}");

					lesson.IsUpdating = false;
					lesson.UpdateProgress = 0;
					InvokeProgressActions(lesson, 0, 0, 0);

					OnDownloadPermissionDeclined(lesson);
				}
			}

			//Cleanup
			var c = (WebClient)sender;
			// The timer stops only when the last download is removed, so the others stay watched.
			c.Dispose();
			dictionary.Remove(c);

			if (dictionary.Count == 0)
				m_InternetCheckTimer.Stop();
		}

		private static void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
		{
			var lesson = dictionary[(WebClient)sender];
			if (lesson != null)
			{
				// Progress is forwarded only when the whole percentage changes, so listeners get
				// at most about 101 updates (0 to 100) instead of one per received chunk.
				if (lesson.UpdateProgress != e.ProgressPercentage)
				{
					lesson.UpdateProgress = e.ProgressPercentage;
					InvokeProgressActions(lesson, e.ProgressPercentage, e.BytesReceived, e.TotalBytesToReceive);
				}
			}
		}

		/// <summary>
		/// Byte counts arrive as long and are passed to OnBytesUpdate as float.
		/// </summary>
		private static void InvokeProgressActions(Lesson lesson, float progress, float bytesReceived, float totalBytes)
		{
			OnPercentageUpdate.Invoke(lesson, progress);
			OnBytesUpdate.Invoke(lesson, bytesReceived, totalBytes);
		}
	}
}
