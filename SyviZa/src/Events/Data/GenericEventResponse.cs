/*
 * Envelope whose Data is a plain string; it is the return type for deleting an event.
 */
using SyviZa.Data;

namespace SyviZa.Events.Data
{
    public struct GenericEventResponse
    {
        public string Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
