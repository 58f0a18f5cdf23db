/*
 * Envelope for the application listing: Data is an array of nullable entries, next to a success
 * flag, a message and validation errors.
 */
using SyviZa.Applications.Data.ResponseDtos;
using SyviZa.Azure;
using SyviZa.Data;

namespace SyviZa.Applications.Data {
    public struct GetApplicationsResponse {
        public ResponseApplication?[] Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
