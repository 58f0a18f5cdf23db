/*
 * Data for one launcher application entry. The settings classes fill only ID, display name,
 * description, version, executable path and sort priority; the other members keep their defaults,
 * such as null strings, DateTime.MinValue and zero.
 */
using System;

namespace ZenneNo.Shared.Versions
{
    public class Application
    {
        public string Id { get; set; }
        public bool IsLatest { get; set; }
        public bool IsArchived { get; set; }
        public string AppDisplayName { get; set; }
        public string Strapline { get; set; }
        public string Description { get; set; }
        public string Synopsis { get; set; }
        public string Benefits { get; set; }
        public string Acknowledgements { get; set; }
        public string SpotlightDescription { get; set; }
        public DateTime AppCreatedOnUTC { get; set; }
        public int SortPriority { get; set; }
        public string ReleaseVersion { get; set; }
        public int ReleaseType { get; set; }
        public DateTime ReleasedOnUTC { get; set; }
        public Uri DownloadURL { get; set; }


        /// <summary>
        /// Plain fields rather than properties; ExecutablePath is set from the registry value on
        /// Windows or from the fixed macOS path.
        /// </summary>
        public string ExecutablePath;
        public bool HasUpdate;
        public bool IsInstalled;
    }
}
