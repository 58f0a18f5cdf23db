/*
 * A project's stored fields, plus the delete command's handlers: a confirmed delete removes the
 * project's file and has Data reload the list.
 */
using System;
using System.Diagnostics;
using System.Windows.Input;
using System.Threading;
using System.IO;

namespace ZenneNo
{
	public partial class Project
	{
		public string Title { get; set; }
		public string Description { get; set; }
		public string Name { get; set; }
		public string Filename { get; set; }
		public DateTime CreationDate { get; set; }
		public ICommand DeleteCommand { get; set; }

		public void Delete (object param)
		{
			// Cancelling the dialog leaves both the file and the list untouched.
			if (ConfirmationDialog.ShowModal("Are you sure you want to delete this project?", Name, "Delete"))
			{
				// The list is rebuilt from disk after the file is removed.
				File.Delete(Filename);
				Data.ProjectsChanged();
			}
		}

		/// <summary>
		/// The parameter is ignored and the command is always enabled.
		/// </summary>
		public bool CanDelete (object param) => true;
	}

}
