/*
 * Upload reply envelope; when present, Data pairs a ShareId Guid with an Azure.AzureFileToken, and
 * it stays null when the JSON omits it.
 */
using SyviZa.Data;
using System;

namespace SyviZa.Lessons.Data
{
    public partial struct UploadLessonResponse
    {
        public UploadResponseLessonData? Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }

    public struct UploadResponseLessonData
    {
        public Guid ShareId { get; set; }
        public Azure.AzureFileToken Token { get; set; }
    }
}
