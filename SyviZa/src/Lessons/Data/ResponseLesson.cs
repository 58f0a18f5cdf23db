/*
 * Declares the share, upload and file-access fields of a lesson record; the
 * ResponseLesson.Session.cs declaration adds the schedule and people fields, and together they
 * form one struct.
 */
using System;

namespace SyviZa.Lessons.Data
{
    /// <summary>
    /// Thumbnails and Attachments come back as URIs, while uploads send them as strings.
    /// </summary>
    public partial struct ResponseLesson
    {
        public Guid ShareId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPublic { get; set; }
        public DateTime Created { get; set; }
        public DateTime UploadDate { get; set; }
        /// <summary>
        /// Held as a long, so sizes of 2 GiB and above, past the range of an int, still fit.
        /// </summary>
        public long ContentLength { get; set; }
        public string UploadedBy { get; set; }
        public Users.Data.ResponseOrganisation Organisation { get; set; }
        public Uri DownloadLink { get; set; }
        public string[] Tags { get; set; }
        public Uri[] Thumbnails { get; set; }
        public Uri[] Attachments { get; set; }
        public Azure.AzureFileToken Token { get; set; }
        
    }
}
