using SyviZa.Data;

namespace SyviZa.Lessons.Data {
    /// <summary>
    /// Data is a non-nullable struct, so on failure it holds a default value with a null LessonID.
    /// </summary>
    public partial struct UploadLessonResponse {
        public struct UploadLessonResponseData {
            public string LessonID { get; set; }
        }
    }
}
