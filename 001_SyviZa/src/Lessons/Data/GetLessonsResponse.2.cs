using SyviZa.Azure;
using SyviZa.Data;

namespace SyviZa.Lessons.Data {
    /// <summary>
    /// Each element may be null, so check every entry.
    /// </summary>
    public partial struct GetLessonsResponse {
    }
}
