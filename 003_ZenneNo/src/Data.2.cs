using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Threading;
using Newtonsoft.Json;
using System.ComponentModel;
using System.IO;
using static System.Environment;
using System.Linq;
using ZenneNo.Versions;
using ZenneNo.Utilities;
using System.Windows.Media.Imaging;

namespace ZenneNo
{

	/// <summary>
	/// Single shared instance. Lessons and projects are loaded while the type initializes, so the
	/// first touch of Instance runs the web, registry and disk scans.
	/// </summary>
	public class Data : INotifyPropertyChanged
	{
		/// <summary>
		/// Assigned only after LoadData returns. Notifiers called from Lesson setters during
		/// loading see null here and do nothing.
		/// </summary>
		static private readonly Data ms_Instance = LoadData();

		public event PropertyChangedEventHandler PropertyChanged = delegate { };
		public ICommand CreateNewProjectCommand { get; set; }
		public static Data Instance { get { return ms_Instance; } }

		public bool LessonCreatorInstalled { get; set; }

		private Data ()
		{
			CreateNewProjectCommand=new DelegateCommand(CreateNewProject, CanCreateNewProject);
		}

		private static Data LoadData ()
		{
			Data data = new Data();

			LoadLessons(data);
			LoadProjects(data);

			return data;
		}

		private static void LoadLessons (Data data)
		{
			BitmapImage icon = ImageHelper.LoadBitmap("Resources/Icons/Profile.png");

			// Null or empty when offline; the installed list then stands in below.
			var webApps = WebApi.GetAppsList();

			var installedApps = RegistryAccess.GetApplications();
			// Make sure that in offline mode, we still work.
			if (webApps == null || webApps.Count == 0)
				webApps = installedApps;

			// Reset so that only the loop below can set it.
			data.LessonCreatorInstalled = false;

			if (installedApps != null && installedApps.Count > 0)
			{
				foreach (var webApp in webApps)
				{
					// True unless an installed entry with the same Id proves otherwise, so
					// uninstalled apps show as needing install.
					webApp.HasUpdate = true; // default value.

					foreach (var installedApp in installedApps)
					{
						// Apps that we haven't seen before, always have an update.
						if (installedApp.Id == webApp.Id)
						{
							webApp.IsInstalled = true;

							// Move appropriate data, when we can't just replace the App with the Installed App.

							string installed = installedApp.Versions[installedApp.Versions.Length - 1].VersionInfo;
							if (webApp.Versions.Length > 0)
							{
								// We need to do this here, because Version stuff isn't filled in most likely for Web apps
								string webApi = webApp.Versions[webApp.Versions.Length - 1].VersionInfo;
								// Web entries carry no executable name, so Run needs the installed
								// one.
								webApp.Versions[webApp.Versions.Length - 1].ExecutableName = installedApp.Versions[installedApp.Versions.Length - 1].ExecutableName;

								// If they are the same, we don't need an update
								webApp.HasUpdate = installed != webApi;
							}
							else
							{
								// Make sure we have a Version, when we wouldn't combine web and installed apps together above.
								webApp.Versions = new ApplicationVersion[] {
								new ApplicationVersion
								{
									ExecutableName=installedApp.Versions[installedApp.Versions.Length - 1].ExecutableName,
									VersionInfo = installed
								}
							};
								webApp.HasUpdate = false;
							}
						}
					}
				}
			}
			else
			{
				foreach (var webApp in webApps)
				{
					// With nothing installed, every app is offered for install.
					webApp.HasUpdate = true; // default value.
				}
			}

			if (webApps != null)
			{
				// Add it to the main list with the locally computed Version info, because this goes
				// against the web api for examining unversioned remote apps for updates.
				data.Lessons.Clear();

				foreach (var webApp in webApps)
				{
					// Apps without any version can be neither run nor compared, so they are left
					// out.
					if (webApp.Versions == null || webApp.Versions.Length == 0)
						continue;

					Lesson lesson = new Lesson
					{
						Title = webApp.ApplicationName,
						Description = webApp.Description,
						HasUpdate = webApp.HasUpdate,
						Icon = icon,
						IsUpdating = false,
						IsInstalled = webApp.IsInstalled,
						UpdateProgress = 0.0f,
						ShouldShowAsLesson = webApp.ContentType != "Content Library" && webApp.ContentType != "Launcher",
						AppData = webApp
					};

					data.Lessons.Add(lesson);

					// The lesson creator is the installed teaching app.
					if (lesson.IsInstalled && lesson.AppData.ContentType == "TeachingApp")
					{
						data.LessonCreatorInstalled = true;
					}
				}
			}
		}

		/// <summary>
		/// Each entry holds a JSON string literal whose text is itself JSON, so it is read as a
		/// string here and parsed again by the caller. A missing entry gives "", which callers
		/// treat as absent.
		/// </summary>
		static private string LoadJsonFromArchive (SessionArchive archive, string path)
		{
			string jsonString = string.Empty;
			Stream jsonStream = archive.GetFileStream(path);
			if (jsonStream != null)
			{
				using (StreamReader streamReader = new StreamReader(jsonStream))
				{
					using (JsonTextReader reader = new JsonTextReader(streamReader))
					{
						JsonSerializer serializer = new JsonSerializer();
						jsonString = (string)serializer.Deserialize(streamReader, typeof(string));
					}
				}
			}

			return jsonString;
		}

		private static void LoadProjects (Data data)
		{
			string documentsDir = Path.Combine(GetFolderPath(SpecialFolder.Personal), "VendorStudio");
			documentsDir = Path.Combine(documentsDir, "Edify");
			documentsDir = Path.Combine(documentsDir, "Sessions");

			// Cleared before the folder check, so a removed folder empties the list.
			data.Projects.Clear();

			if (!Directory.Exists(documentsDir))
				return;

			DirectoryInfo directoryInfo = new DirectoryInfo(documentsDir);

			foreach (FileInfo fileInfo in directoryInfo.GetFiles(string.Format("*.{0}", SessionArchive.Extension)))
			{
				string name = Path.GetFileNameWithoutExtension(fileInfo.Name);

				SessionArchive sessionArchive = new SessionArchive(fileInfo.FullName);

				// Fallback count, used only when FileData.json is missing.
				string[] attachments = sessionArchive.GetFileNamesInDirectory("Assets", true);

				string infoString = LoadJsonFromArchive(sessionArchive, "Info.json");
				string fileDataString = LoadJsonFromArchive(sessionArchive, "FileData.json");

				Session session = null;
				List<MediaInfo> mediaInfoList = null;

				if (!string.IsNullOrEmpty(infoString))
				{
					session = JsonConvert.DeserializeObject<Session>(infoString);
				}

				if (!string.IsNullOrEmpty(fileDataString))
				{
					mediaInfoList = JsonConvert.DeserializeObject<List<MediaInfo>>(fileDataString);
				}

				DateTime creationDate;
				// A missing session or an unparsable date falls back to the file's creation time.
				if (session == null || !DateTime.TryParse(session.CreationDate, out creationDate))
				{
					creationDate = fileInfo.CreationTime;
				}

				Project project = new Project
				{
					Title = (session != null) ? session.Title : name,
					Description = (session != null) ? session.Description : "",
					NumAttachments = (mediaInfoList != null) ? mediaInfoList.Count : attachments.Length,
					CreationDate = creationDate,
					Name = name,
					Filename = fileInfo.FullName
				};

				data.Projects.Add(project);

				// Closed after each archive is read.
				sessionArchive.Close();
			}
		}

		public ObservableCollection<Project> Projects { get; } = new ObservableCollection<Project>();
		/// <summary>
		/// Empty whenever the teaching app is absent, since only it can open projects.
		/// </summary>
		public IEnumerable<Project> VisibleProjects => from l in Projects where (LessonCreatorInstalled) orderby l.Title select l;
		/// <summary>
		/// Static so Lesson setters can refresh the aggregate lists without holding a reference.
		/// </summary>
		static public void UpdatesChanged ()
		{
			if (ms_Instance != null)
			{
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(Updates)));
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(NumUpdates)));
			}
		}
		static public void InstalledChanged ()
		{
			if (ms_Instance != null)
			{
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(Installed)));
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(HasNewLessons)));
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(NumNewLessons)));
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(NoExemplarLessons)));
			}
		}
		static public void ProjectsChanged ()
		{
			if (ms_Instance != null)
			{
				// Reloads from disk rather than editing the list in place.
				LoadProjects(ms_Instance);
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(VisibleProjects)));
			}
		}
		/// <summary>
		/// Replaces each matching lesson's AppData with the registry entry. The web download URL
		/// and version are carried over, so later updates still use the web data. Both version
		/// arrays must be non-empty.
		/// </summary>
		public void RescanInstalled ()
		{
			var installedApps = RegistryAccess.GetApplications();

			foreach (var installedApp in installedApps)
			{
				foreach (var lesson in Lessons)
				{
					// Move appropriate data, when we can't just replace the App with the Installed App.
					if (lesson.AppData.Id == installedApp.Id)
					{
						installedApp.Versions.Last().DownloadUrl = lesson.AppData.Versions.Last().DownloadUrl;
						installedApp.Versions.Last().VersionInfo = lesson.AppData.Versions.Last().VersionInfo;
						lesson.AppData = installedApp;
						lesson.IsInstalled = true;
					}
				}
			}
			UpdatesChanged();
			InstalledChanged();
		}

		public ObservableCollection<Lesson> Lessons { get; } = new ObservableCollection<Lesson>();
		public IEnumerable<Lesson> Installed => from l in Lessons where (l.IsInstalled && l.ShouldShowAsLesson) orderby l.AppData.SortPriority, l.Title select l;
		/// <summary>
		/// Also holds lessons not yet installed, so it lists both installs and updates.
		/// </summary>
		public IEnumerable<Lesson> Updates => from l in Lessons where (l.HasUpdate || l.IsUpdating || !l.IsInstalled) orderby l.AppData.SortPriority, l.Title select l;
		public bool HasUpdates => Updates.Any();
		public int NumUpdates => Updates.Count();
		public bool AreNoProjects => Projects.Count == 0;
		public bool NoExemplarLessons => !Installed.Any();
		public bool HasNewLessons => NumNewLessons > 0;
		/// <summary>
		/// Raises no change event itself; HasNewLessons is refreshed only through InstalledChanged.
		/// </summary>
		public int NumNewLessons { get; set; }
		/// <summary>
		/// The last TeachingApp in Lessons wins. The result is "" when there is none.
		/// </summary>
		public string FindTeachingAppExecutable()
		{
			string executable = "";
			foreach (var lesson in Lessons)
			{
				if (lesson.AppData.ContentType == "TeachingApp")
				{
					executable = lesson.AppData.Versions[lesson.AppData.Versions.Length - 1].ExecutableName;
				}
			}
			return executable;
		}
		public void CreateNewProject(object param)
		{ 
			// The launcher keeps a wait cursor for 10 seconds and then exits, leaving the teaching
			// app running.
			Process.Start(FindTeachingAppExecutable(), "/new");

			Mouse.OverrideCursor = Cursors.Wait;
			Thread.Sleep(10000);
			
			System.Windows.Application.Current.Shutdown();
		}
		public bool CanCreateNewProject (object param)
		{
			return Instance.LessonCreatorInstalled;
		}
		public string UserName { get; set; }
		public string WebToken { get; set; }
		public string FullName { get; set; }
	}

}
