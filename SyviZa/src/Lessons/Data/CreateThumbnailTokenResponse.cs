/*
 * Envelope for a lesson thumbnail upload token, shaped like the events version but in its own
 * namespace.
 */
using SyviZa.Azure;
using SyviZa.Data;

namespace SyviZa.Lessons.Data {
    public struct CreateThumbnailTokenResponse {
        public AzureFileToken Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
