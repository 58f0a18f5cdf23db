/*
 * A single lesson as returned: its id, title, thumbnail, time window and categories; its host,
 * co-hosts and participants as strings; and whether sign-in is required.
 */
using System;

namespace SyviZa.Lessons.Data
{
    public partial struct ResponseLesson {
        public Guid LessonId { get; set; }
        public string Title { get; set; }
        public Uri Thumbnail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string[] Categories { get; set; }
        public string Host { get; set; }
        public string[] CoHosts { get; set; }
        public string[] Participants { get; set; }
        public bool RequiresSignIn { get; set; }
    }
}
