using SyviZa.Data;

namespace SyviZa.Lessons.Data
{
    /// <summary>
    /// Data is null when the lesson is not returned.
    /// </summary>
    public partial struct GetLessonResponse {
    }
}
