/*
 * Listing result for events: Data holds nullable entries, and each entry mirrors ResponseEvent
 * with an added Token.
 */
using System;
using SyviZa.Azure;
using SyviZa.Data;

namespace SyviZa.Events.Data {
    public struct GetEventsResponse {
        public GetEventsResponseEvent?[] Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
    public struct GetEventsResponseEvent {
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
        /// <summary>
        /// Each listed event carries its own AzureFileToken, a base URL and SAS token, alongside
        /// the plain Thumbnail URI.
        /// </summary>
        public AzureFileToken Token { get; set; }
    }
}
