/*
 * Lesson-listing reply envelope; Data is an array whose entries may each be null.
 */
using SyviZa.Data;

namespace SyviZa.Lessons.Data
{
    public struct GetLessonsResponse
    {
        public ResponseLesson?[] Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
