/*
 * Contract for lesson operations (upload, fetch one, list, update and delete), each in blocking
 * and Task-based forms with the caller's web token. Fetch, update and delete address a lesson by
 * share id, and update takes a separate UpdateLesson payload.
 */
using System.Threading.Tasks;
using SyviZa.Lessons.Data;

namespace SyviZa.Lessons {
    internal interface ILessonsAPI {
        UploadLessonResponse UploadLesson (Lesson lessonToUpload, string webToken);
        GetLessonResponse GetLesson (string lessonShareId, string webToken);
        GetLessonsResponse GetLessons(GetLessonsQueries queries, string webToken);
        GenericLessonResponse UpdateLesson(string lessonShareId, UpdateLesson updateLesson, string webToken);
        GenericLessonResponse DeleteLesson (string lessonShareId, string webToken);
        Task<UploadLessonResponse> UploadLessonAsync (Lesson lessonToUpload, string webToken);
        Task<GetLessonResponse> GetLessonAsync (string lessonShareId, string webToken);
        Task<GetLessonsResponse> GetLessonsAsync (GetLessonsQueries queries, string webToken);
        Task<GenericLessonResponse> UpdateLessonAsync (string lessonShareId, UpdateLesson updateLesson, string webToken);
        Task<GenericLessonResponse> DeleteLessonAsync (string lessonShareId, string webToken);
    }
}
