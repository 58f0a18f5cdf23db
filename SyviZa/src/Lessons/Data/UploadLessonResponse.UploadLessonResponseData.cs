using SyviZa.Data;

namespace SyviZa.Lessons.Data {
    public partial struct UploadLessonResponse {
        /// <summary>
        /// A non-nullable struct, so a default value holds a null LessonID.
        /// </summary>
        public struct UploadLessonResponseData {
            public string LessonID { get; set; }
        }
    }
}
