/*
 * Envelope for an event thumbnail upload token: Data carries the base URL and the SAS token.
 */
using SyviZa.Azure;
using SyviZa.Data;

namespace SyviZa.Events.Data
{
    public struct CreateThumbnailTokenResponse
    {
        public AzureFileToken Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
