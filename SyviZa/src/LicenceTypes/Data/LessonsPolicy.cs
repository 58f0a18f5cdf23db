/*
 * Lesson upload and create count caps held in a PolicyList.
 */
namespace SyviZa.LicenceTypes.Data
{
    public class LessonsPolicy
    {
        public int MaxLessonUploadCount { get; set; }
        public int MaxLessonCreateCount { get; set; }
    }

}
