/*
 * Envelope for fetching a single event, plus the filters for listing events: category and tag
 * arrays, a sort key, and a start date passed as a string.
 */
using SyviZa.Data;

namespace SyviZa.Events.Data
{
    public struct GetEventResponse
    {
        public ResponseEvent? Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
    public struct GetEventsQueries
    {
        public string[] Categories { get; set; }
        public string[] Tags { get; set; }
        public string SortBy { get; set; }
        public string FromDate { get; set; }
    }

}
