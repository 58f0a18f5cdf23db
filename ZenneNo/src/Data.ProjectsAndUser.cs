/*
 * Refreshes the projects list from disk and raises PropertyChanged for VisibleProjects so bindings
 * read it again. It does nothing until a Data instance exists, and it holds simple command and
 * binding helpers.
 */
using System.ComponentModel;
using System.Linq;

namespace ZenneNo
{

	public partial class Data : INotifyPropertyChanged
	{
		static public void ProjectsChanged ()
		{
			if (ms_Instance != null)
			{
				// Reloads from disk rather than editing the list in place.
				LoadProjects(ms_Instance);
				ms_Instance.PropertyChanged?.Invoke(ms_Instance, new PropertyChangedEventArgs(nameof(VisibleProjects)));
			}
		}
		public bool NoExemplarLessons => !Installed.Any();
		public bool CanCreateNewProject (object param)
		{
			return Instance.LessonCreatorInstalled;
		}
		public string WebToken { get; set; }
		public string FullName { get; set; }
	}

}
