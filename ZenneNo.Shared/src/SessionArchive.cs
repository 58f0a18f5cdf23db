using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenneNo.Shared
{
    /// <summary>
    /// A lesson file (.edify): a zip archive whose JSON entries each hold one JSON string value,
    /// the serialized data. It is read until Close; AddJson rewrites one entry in place.
    /// </summary>
    public class SessionArchive
    {
        #region Constants

        public const string Extension = "edify";
        public const string SessionData_Path = "SessionData.json";
        public const string StagesData_Path = "StagesData.json";
        /// <summary>
        /// Legacy layout: the session info, media and stages are kept in separate entries.
        /// </summary>
        public const string InfoData_Path = "InfoData.json";
        public const string FileData_Path = "FileData.json";

        #endregion

        #region Variables

        private readonly string m_FilePath;
        private ZipArchive m_Archive;

        #endregion

        #region Constructors

        public SessionArchive(string filePath)
        {
            m_FilePath = filePath;
        }

        #endregion

        #region Archive

        /// <summary>
        /// Opens the file for reading. False when it is missing, locked or not a zip archive.
        /// </summary>
        public async Task<bool> LoadAsync()
        {
            try
            {
                m_Archive = await Task.Run(() => ZipFile.OpenRead(m_FilePath));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Close()
        {
            m_Archive?.Dispose();
            m_Archive = null;
        }

        /// <summary>
        /// The entry's stream, or null when the archive has no such entry. Both '/' and '\' separate
        /// folders in the path.
        /// </summary>
        public Stream GetFileStream(string path)
        {
            return m_Archive?.GetEntry(EntryName(path))?.Open();
        }

        /// <summary>
        /// The paths of the files in the folder; with recursive, those of its sub-folders too.
        /// </summary>
        public string[] GetFileNamesInDirectory(string directory, bool recursive)
        {
            if (m_Archive == null)
            {
                return new string[0];
            }
            string prefix = EntryName(directory).TrimEnd('/') + "/";
            return m_Archive.Entries
                .Select(entry => entry.FullName.Replace('\\', '/'))
                .Where(name => name.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) && !name.EndsWith("/"))
                .Where(name => recursive || name.IndexOf('/', prefix.Length) < 0)
                .ToArray();
        }

        /// <summary>
        /// Stores json as the entry at entryPath, replacing what was there, as the single JSON
        /// string value that the readers of the archive expect.
        /// </summary>
        public async Task AddJson(string json, string entryPath)
        {
            Close();
            try
            {
                await Task.Run(() =>
                {
                    using (ZipArchive archive = ZipFile.Open(m_FilePath, ZipArchiveMode.Update))
                    {
                        string name = EntryName(entryPath);
                        archive.GetEntry(name)?.Delete();
                        using (StreamWriter writer = new StreamWriter(archive.CreateEntry(name).Open()))
                        {
                            writer.Write(JsonConvert.SerializeObject(json));
                        }
                    }
                });
            }
            finally
            {
                await LoadAsync();
            }
        }

        public override string ToString()
        {
            return m_FilePath;
        }

        private static string EntryName(string path)
        {
            return path.Replace('\\', '/');
        }

        #endregion
    }
}
