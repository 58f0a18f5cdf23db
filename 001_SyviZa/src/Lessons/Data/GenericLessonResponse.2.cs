using SyviZa.Data;

namespace SyviZa.Lessons.Data
{
    /// <summary>
    /// Envelope whose payload is a plain string, used by update and delete.
    /// </summary>
    public partial struct GenericLessonResponse
    {
    }
}
