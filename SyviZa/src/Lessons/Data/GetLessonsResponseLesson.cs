/*
 * One lesson entry in a lesson listing, shaped like an event listing entry but without an attendee
 * cap and with a RequiresSignIn flag. Token carries a base URL and SAS token beside the Thumbnail
 * URI.
 */
using System;
using SyviZa.Azure;

namespace SyviZa.Lessons.Data
{
    public struct GetLessonsResponseLesson
    {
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
        public bool RequiresSignIn { get; set; }
        public AzureFileToken Token { get; set; }
    }
}
