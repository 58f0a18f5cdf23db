/*
 * Listing options turned into a query string by LessonsAPI; a default value has LessonType
 * UserOnly.
 */
namespace SyviZa.Lessons.Data
{
    public struct GetLessonsQueries
    {
        public enum LessonTypes
        {
            UserOnly, // (Default)
            Organisation,
            All,
        }
        public LessonTypes LessonType { get; set; }

        public string SortBy { get; set; }
    }
}
