/*
 * Reply envelope for lesson update and delete, where Data is a plain string.
 */
using SyviZa.Data;

namespace SyviZa.Lessons.Data
{
    public struct GenericLessonResponse
    {
        public string Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
