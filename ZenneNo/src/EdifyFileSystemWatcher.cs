/*
 * Watches a folder and all its subfolders for files matching the .edify filter, and re-raises the
 * inner FileSystemWatcher's delete, create, change and rename notifications through its own public
 * events. The original sender and arguments are passed on unchanged. The constructor wires the
 * handlers and starts watching at once, so subscribers that attach later may miss notifications
 * raised in the meantime. EnableRaisingEvents and DisableRaisingEvents switch the same inner
 * watcher that OnChanged also turns off and on around its own dispatch.
 */
using System.IO;

namespace ZenneNo
{
    public class EdifyFileSystemWatcher
    {
        /// <summary>
        /// An event that is fired when a lesson gets deleted.
        /// </summary>
        public event FileSystemEventHandler Deleted = delegate { };

        /// <summary>
        /// An event that is fired when a lesson gets created.
        /// </summary>
        public event FileSystemEventHandler Created = delegate { };

        /// <summary>
        /// An event that is fired when a lesson gets changed.
        /// </summary>
        public event FileSystemEventHandler Changed = delegate { };

        /// <summary>
        /// An event that is fired when a lesson gets renamed.
        /// </summary>
        public event RenamedEventHandler Renamed = delegate { };

        /// <summary>
        /// Created once in the constructor; every handler checks it for null before forwarding
        /// anything.
        /// </summary>
        private FileSystemWatcher m_Watcher;

        public EdifyFileSystemWatcher( string folderPath)
        {
            // Create a new FileSystemWatcher and set its properties.
            m_Watcher = new FileSystemWatcher(folderPath);
            // Many notify flags are combined, so a single save can raise several Changed
            // notifications for the same file, such as a write followed by a size or attribute
            // change.
            m_Watcher.NotifyFilter = NotifyFilters.LastAccess | NotifyFilters.LastWrite
                | NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.Size | NotifyFilters.CreationTime | NotifyFilters.Security;

            // Register event handlers.
            m_Watcher.Deleted += OnDeleted;
            m_Watcher.Created += OnCreated;
            m_Watcher.Changed += OnChanged;
            m_Watcher.Renamed += OnRenamed;

            // Only watch .edify files.
            m_Watcher.Filter = "*.edify";

            // Begin watching.
            m_Watcher.IncludeSubdirectories = true;
            // Events are turned on last, after the filter and IncludeSubdirectories are set, so
            // the first notifications already use the .edify filter across the whole folder tree.
            m_Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Sets the start raising events to true, can only be set from the main thread
        /// </summary>
        public void EnableRaisingEvents()
        {
            // Resumes notifications on the same inner watcher after DisableRaisingEvents, or after
            // OnChanged has paused it.
            m_Watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Sets the start raising events to false, can only be set from the main thread
        /// </summary>
        public void DisableRaisingEvents()
        {
            m_Watcher.EnableRaisingEvents = false;
        }

        private void OnDeleted(object sender, FileSystemEventArgs e)
        {
            if (m_Watcher == null)
            {
                return;
            }
            // The sender is the inner FileSystemWatcher, not this wrapper, so subscribers cannot
            // tell which wrapper raised the event from the sender.
            Deleted?.Invoke(sender, e);
        }

        private void OnCreated(object sender, FileSystemEventArgs e)
        {
            if (m_Watcher == null)
            {
                return;
            }
            Created?.Invoke(sender, e);
        }

        private void OnChanged(object sender, FileSystemEventArgs e)
        {
            if (m_Watcher == null)
            {
                return;
            }
            // Events are switched off while the Changed subscribers run, so a burst of change
            // notifications during that time is not delivered to them.
            m_Watcher.EnableRaisingEvents = false;
            // The inner Changed notification is forwarded only when its ChangeType is exactly
            // Changed.
            if (e.ChangeType != WatcherChangeTypes.Changed)
            {
                return;
            }
            Changed?.Invoke(sender, e);
            m_Watcher.EnableRaisingEvents = true;
        }

        private void OnRenamed(object sender, RenamedEventArgs e)
        {
            if (m_Watcher == null)
            {
                return;
            }
            // RenamedEventArgs carries both the old and the new path, and both reach subscribers
            // unchanged.
            Renamed?.Invoke(sender, e);
        }
    }
}
