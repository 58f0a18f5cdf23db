using SyviZa.Data;

namespace SyviZa.Lessons.Data {
    /// <summary>
    /// Data is a non-nullable struct, so on failure it holds a default value with a null LessonID.
    /// </summary>
    public struct UploadLessonResponse {
        public UploadLessonResponseData Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
        public struct UploadLessonResponseData {
            public string LessonID { get; set; }
        }
    }
}
