/*
 * Result of creating or updating an event: Data gives the event id and, as string arrays, the
 * accounts reported as unregistered or denied access.
 */
using SyviZa.Data;

namespace SyviZa.Events.Data
{
    public struct EventResponse
    {
        public EventResponseData? Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
    public struct EventResponseData
    {
        public string EventId { get; set; }
        public string[] UnregisteredAccounts { get; set; }
        public string[] AccessDeniedAccounts { get; set; }
    }
}
