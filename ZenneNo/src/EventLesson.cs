/*
 * Holds a lesson's share ID, name and public flag. The values come either from separate arguments
 * or from a ResponseLesson, whose ShareId is converted to its string form.
 */
using SyviZa.Lessons.Data;

namespace ZenneNo
{
    public class EventLesson
    {
        public EventLesson(string shareId, string name, bool isPublic)
        {
            ShareID = shareId;
            Name = name;
            IsPublic = isPublic;
        }

        public EventLesson(ResponseLesson lesson)
        {
            ShareID = lesson.ShareId.ToString();
            Name = lesson.Name;
            IsPublic = lesson.IsPublic;
        }

        public string ShareID { get; set; }
        public string Name { get; set; }
        public bool IsPublic { get; set; }
    }
}
