/*
 * A single event as the server returns it. IsPublic is non-nullable, and co-hosts and participants
 * are plain strings rather than Account values. GetEventResponse wraps it as nullable Data.
 */
using System;

namespace SyviZa.Events.Data {
    public struct ResponseEvent {
        public Guid EventId { get; set; }
        public bool IsPublic { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri Thumbnail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ShareId { get; set; }
        public string[] Categories { get; set; }
        public string[] Tags { get; set; }
        public byte MaxAttendies { get; set; }
        public string Host { get; set; }
        public string[] CoHosts { get; set; }
        public string[] Participants { get; set; }
    }
}
