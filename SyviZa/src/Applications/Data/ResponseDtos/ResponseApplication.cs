/*
 * Describes one application release as the listing returns it: identity, latest and archived
 * flags, display text, creation and release times, sort priority, release version and type, a
 * download location, install hints and feature highlights.
 */
using System;
using SyviZa.Azure;

namespace SyviZa.Applications.Data.ResponseDtos {
    public struct ResponseApplication {
        public Guid AppId { get; set; }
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
        public bool IsMandatory { get; set; }
        public int NumberOfDaysLeftToDownload { get; set; }
        public int EstimatedInstallTimeInMinutes { get; set; }
        public string[] ReleaseNotes { get; set; }
        public ReleaseFeature[] ReleaseFeatures { get; set; }
    }
    /// <summary>
    /// ReleaseFeature is a class, so entries in ReleaseFeatures can be null, and each entry may
    /// carry several image URIs.
    /// </summary>
    public class ReleaseFeature {
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri[] Images { get; set; }
    }
}
