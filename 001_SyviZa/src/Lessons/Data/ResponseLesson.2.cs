using System;

namespace SyviZa.Lessons.Data
{
    /// <summary>
    /// Single lesson as returned. Unlike events, it has no attendee cap but carries RequiresSignIn.
    /// </summary>
    public struct ResponseLesson {
        public Guid LessonId { get; set; }
        public bool IsPublic { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri Thumbnail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ShareId { get; set; }
        public string[] Categories { get; set; }
        public string[] Tags { get; set; }
        public string Host { get; set; }
        public string[] CoHosts { get; set; }
        public string[] Participants { get; set; }
        /// <summary>
        /// A missing value reads as false.
        /// </summary>
        public bool RequiresSignIn { get; set; }
    }
}
