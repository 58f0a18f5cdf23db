/*
 * Upload body for a new lesson, serialized whole by JsonConvert; default settings include nulls,
 * so unset strings and arrays go out as JSON null.
 */
using SyviZa.Data;
using System;

namespace SyviZa.Lessons.Data
{
    public struct Lesson
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPublic { get; set; }
        public bool Uploaded { get; set; }
        public long ContentLength { get; set; }
        public DateTime Created { get; set; }
        public Uri DownloadLink { get; set; }
        public string[] Tags { get; set; }
        public string[] Attachments { get; set; }
        public string[] Thumbnails { get; set; }
    }
}
