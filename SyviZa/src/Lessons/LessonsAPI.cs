/*
 * Client for the lesson endpoints, built the same way as the event client. Each method maps to one
 * WebRequests verb on base/lesson, base/lesson/{shareId} or base/lessons with a query string. It
 * returns the deserialized envelope for success and error replies alike. Lessons are addressed by
 * a share id string that is passed separately from any body. The async methods build the same URLs
 * and await the async verbs.
 */
using SyviZa.Lessons.Data;
using System.Threading.Tasks;

namespace SyviZa.Lessons
{
    public class LessonsAPI : BaseAPI, ILessonsAPI
    {
        public LessonsAPI(string publicAPIBaseURL)
            : base(publicAPIBaseURL) { }

        public UploadLessonResponse UploadLesson(Lesson lessonToUpload, string webToken)
        {
            return m_WebRequests.Post<Lesson, UploadLessonResponse>(GenerateWebRequestURL("lesson"), lessonToUpload, webToken);
        }

        public GetLessonResponse GetLesson(string lessonShareId, string webToken)
        {
            return m_WebRequests.Get<GetLessonResponse>(GenerateCustomURL("lesson", lessonShareId), webToken);
        }

        public GetLessonsResponse GetLessons(GetLessonsQueries queries, string webToken)
        {
            // The query string begins with "?", so it is appended straight to base/lessons with no
            // slash.
            return m_WebRequests.Get<GetLessonsResponse>(GenerateCustomURLWithQueries("lessons", GenerateQueryString(queries)), webToken);
        }

        /// <summary>
        /// Unlike the event update, the target id comes from the argument, not the body; the
        /// UpdateLesson value is sent as the PATCH body.
        /// </summary>
        public GenericLessonResponse UpdateLesson(string lessonShareId, UpdateLesson updateLesson, string webToken)
        {
            return m_WebRequests.Patch<UpdateLesson, GenericLessonResponse>(GenerateCustomURL("lesson", lessonShareId), updateLesson, webToken);
        }

        public GenericLessonResponse DeleteLesson(string lessonShareId, string webToken)
        {
            return m_WebRequests.Delete<GenericLessonResponse>(GenerateCustomURL("lesson", lessonShareId), webToken);
        }

        /// ---- ASYNC ---- ///

        public async Task<UploadLessonResponse> UploadLessonAsync(Lesson lessonToUpload, string webToken)
        {
            return await m_WebRequests.PostAsync<Lesson, UploadLessonResponse>(GenerateWebRequestURL("lesson"), lessonToUpload, webToken);
        }

        public async Task<GetLessonResponse> GetLessonAsync(string lessonShareId, string webToken)
        {
            return await m_WebRequests.GetAsync<GetLessonResponse>(GenerateCustomURL("lesson", lessonShareId), webToken);
        }

        public async Task<GetLessonsResponse> GetLessonsAsync(GetLessonsQueries queries, string webToken)
        {
            return await m_WebRequests.GetAsync<GetLessonsResponse>(GenerateCustomURLWithQueries("lessons", GenerateQueryString(queries)), webToken);
        }

        public async Task<GenericLessonResponse> UpdateLessonAsync(string lessonShareId, UpdateLesson updateLesson, string webToken)
        {
            return await m_WebRequests.PatchAsync<UpdateLesson, GenericLessonResponse>(GenerateCustomURL("lesson", lessonShareId), updateLesson, webToken);
        }

        public async Task<GenericLessonResponse> DeleteLessonAsync(string lessonShareId, string webToken)
        {
            return await m_WebRequests.DeleteAsync<GenericLessonResponse>(GenerateCustomURL("lesson", lessonShareId), webToken);
        }

        /// <summary>
        /// Maps LessonType to a returnAll flag: Organisation adds returnAll=true, All adds
        /// returnAll=false, and UserOnly, the default, adds nothing. sortBy is always appended
        /// last. Example: LessonType Organisation with SortBy "name" gives
        /// "?returnAll=true&amp;sortBy=name". A default GetLessonsQueries gives "?sortBy=" because
        /// SortBy is null.
        /// </summary>
        private string GenerateQueryString(GetLessonsQueries queries)
        {
            string queriesToReturn = "?";
            switch (queries.LessonType)
            {
                case GetLessonsQueries.LessonTypes.Organisation:
                    queriesToReturn += "returnAll=true&";
                    break;
                case GetLessonsQueries.LessonTypes.All:
                    queriesToReturn += "returnAll=false&";
                    break;
            }

            queriesToReturn += "sortBy=" + queries.SortBy;

            return queriesToReturn;
        }

        /// <summary>
        /// Inserts the share id into the path as given, with no escaping.
        /// </summary>
        private string GenerateCustomURL(string endpointName, string lessonShareId)
        {
            return GenerateWebRequestURL(endpointName) + "/" + lessonShareId;
        }

        private string GenerateCustomURLWithQueries(string endpointName, string queries)
        {
            return GenerateWebRequestURL(endpointName) + queries;
        }
    }
}
