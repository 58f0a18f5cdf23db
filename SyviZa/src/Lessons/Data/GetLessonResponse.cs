/*
 * Single-lesson reply envelope whose Data stays null when the JSON body has no data field.
 */
using SyviZa.Data;

namespace SyviZa.Lessons.Data
{
    public struct GetLessonResponse
    {
        public ResponseLesson? Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
