/*
 * Keeps process-wide lesson and project selections and a per-user favourites list, and wraps a
 * remote lessons API behind static methods. Selection and favourite changes first call
 * VerifyBeforeChange, which needs a signed-in platform user and sets the favourites file path;
 * without that user the change is dropped silently. Selection events fire only when a list
 * actually changes, while favourite events fire on every call. Favourites are saved as a JSON file
 * after each change and reloaded by FetchFavouriteLessons. The API wrappers turn any thrown
 * exception into a failed response that carries the error text instead of rethrowing.
 */
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading.Tasks;
using System;
using SyviZa.Lessons.Data;
using SyviZa;
using SyviZa.Lessons;
using ZenneNo.Localisation;
using Newtonsoft.Json;
using Serilog;
using ZenneNo.Logger;

namespace ZenneNo
{
    public class LessonsHandler
    {
        /// <summary>
        /// Select and unselect events pass the lesson whose membership just changed; reset events
        /// are raised once per item before the selection is cleared.
        /// </summary>
        public static event Action<Lesson> OnSelectLesson;
        public static event Action<Lesson> OnUnselectLesson;
        public static event Action<Lesson> OnResetLesson;

        public static event Action<Project> OnSelectProject;
        public static event Action<Project> OnUnselectProject;
        public static event Action<Project> OnResetProject;

        /// <summary>
        /// Favourite events carry the identifier stored in the shared favourites list, which is a
        /// lesson's AppData.Id or a project's Info.Title.
        /// </summary>
        public static event Action<string> OnFavourite;
        public static event Action<string> OnUnfavourite;
        public static event Action OnFavouriteFetched;

        public static event Action<Project> OnShareLesson;
        /// <summary>
        /// Receives the number of lessons the current user has uploaded, as counted by
        /// GetOwnLessonsAsync.
        /// </summary>
        public static event Action<int> OnOwnLessonsFetched;

        private static List<Lesson> m_SelectedLessons       = new List<Lesson>();
        private static List<Project> m_SelectedProjects     = new List<Project>();
        /// <summary>
        /// Holds lesson ids and project titles together in one list, so a project whose title
        /// equals a lesson id shares one favourite entry with it.
        /// </summary>
        private static List<string> m_FavouriteList         = new List<string>();
        /// <summary>
        /// Set by VerifyBeforeChange; it stays null until a platform user exists, so file reads and
        /// writes must follow a successful verification.
        /// </summary>
        private static string m_FavouriteLessonsFilePath;

        public static List<Lesson> SelectedLessons   { get => m_SelectedLessons; }
        public static List<Project> SelectedProjects { get => m_SelectedProjects; }
        public static List<string> FavouriteList     { get => m_FavouriteList; }
        public static int NumOfUploadedLessons       { get => m_NumOfUploadedLessons; }
        /// <summary>
        /// Recomputed from the current licence on each read rather than cached.
        /// </summary>
        public static bool NoLimitLessonUpload       { get => NoLimitOnLessonUpload(); }

        private static readonly ILogger m_Logger = LauncherLoggerFactory.GetLogger<LessonsHandler>();
        /// <summary>
        /// Stays null when the configured URL is not a well-formed absolute URI; the API wrappers
        /// then fail inside their try blocks and return failed responses.
        /// </summary>
        private static readonly SyviZa.Lessons.LessonsAPI m_LessonsAPI;
        /// <summary>
        /// Keeps its last value when a fetch fails, and is 0 until GetOwnLessonsAsync first
        /// succeeds.
        /// </summary>
        private static int m_NumOfUploadedLessons = 0;

        static LessonsHandler()
        {
            string publicAPIUrl = ConfigurationManager.AppSettings["EdifyPublicAPIURL"];

            if (Uri.IsWellFormedUriString(publicAPIUrl, UriKind.Absolute))
            {
                m_LessonsAPI = new SyviZa.Lessons.LessonsAPI(publicAPIUrl);
            }
            else
            {
                m_Logger.Error("LessonsHandler - PublicAPI URL is invalid");
            }
        }

        /// <summary>
        /// Returns true only when a platform user exists and their data folder is in place; callers
        /// treat false as "do nothing".
        /// </summary>
        private static bool VerifyBeforeChange()
        {
            try
            {
                // The lists are recreated here because FetchFavouriteLessons can replace the
                // favourites list with null when the file holds JSON null.
                if (m_SelectedProjects == null)
                {
                    m_SelectedProjects = new List<Project>();
                }

                if (m_SelectedLessons == null)
                {
                    m_SelectedLessons = new List<Lesson>();
                }

                if (m_FavouriteList == null)
                {
                    m_FavouriteList = new List<string>();
                }

                if (Data.Instance.PlatformUser == null)
                {
                    return false;
                }

                string id = Data.Instance.PlatformUser.id;

                // For a user id of "42" the folder is the common application data folder followed
                // by /Edify/42, and favourites go in FavouriteLessons.json inside it, so each user
                // gets a separate file.
                string appDataFolderPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData) + "/Edify/" + id;

                if (!Directory.Exists(appDataFolderPath))
                {
                    Directory.CreateDirectory(appDataFolderPath);
                }
                m_FavouriteLessonsFilePath = appDataFolderPath + "/FavouriteLessons.json";

                return true;
            }
            catch(Exception ex)
            {
                // Any failure, such as a folder that cannot be created, is logged and reported as
                // false so the requested change is skipped.
                m_Logger.Error(string.Format("{0} - Error verifying before applying any changes : {1}", nameof(VerifyBeforeChange), ex));
                return false;
            }
        }

        private static void UpdateFavouriteFile()
        {
            try
            {
                // Writes the whole list each time, overwriting the previous file contents;
                // failures are only logged, so memory and file can differ.
                string json = JsonConvert.SerializeObject(m_FavouriteList);

                File.WriteAllText(m_FavouriteLessonsFilePath, json);
            }
            catch (Exception ex)
            {
                m_Logger.Error(string.Format("{0} - Error updating favourite file : {1}", nameof(UpdateFavouriteFile), ex));
            }
        }

        public static void SelectLesson(Lesson less)
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            // Contains relies on Lesson equality, so re-selecting an equal lesson adds nothing and
            // raises no event.
            if (!m_SelectedLessons.Contains(less))
            {
                m_SelectedLessons.Add(less);
                OnSelectLesson?.Invoke(less);
            }
        }

        public static void UnselectLesson(Lesson less)
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            // Unselecting an item that is not selected is a no-op with no event.
            if (m_SelectedLessons.Contains(less))
            {
                m_SelectedLessons.Remove(less);
                OnUnselectLesson?.Invoke(less);
            }
        }

        public static void SelectProject(Project proj)
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            if (!m_SelectedProjects.Contains(proj))
            {
                m_SelectedProjects.Add(proj);
                OnSelectProject?.Invoke(proj);
            }
        }

        public static void UnselectProject(Project proj)
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            if (m_SelectedProjects.Contains(proj))
            {
                m_SelectedProjects.Remove(proj);
                OnUnselectProject?.Invoke(proj);
            }
        }

        public static void ResetSelection()
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            // Handlers get each item while it is still in the list; both lists are cleared only
            // after every reset event has run.
            foreach (Lesson l in m_SelectedLessons)
            {
                OnResetLesson?.Invoke(l);
            }

            foreach (Project p in m_SelectedProjects)
            {
                OnResetProject?.Invoke(p);
            }

            m_SelectedLessons.Clear();
            m_SelectedProjects.Clear();
        }

        /// <summary>
        /// Runs each selected lesson's delete command without verification and leaves the selection
        /// list unchanged.
        /// </summary>
        public static void DeleteSelectedLocalLessons()
        {
            foreach (Lesson l in m_SelectedLessons)
            {
                l.DeleteCommand?.Execute(null);
            }
        }

        public static void DeleteSelectedLocalProjects()
        {
            // All selected projects are checked for a locked file first, so one locked project
            // cancels the whole deletion instead of leaving a partial delete.
            foreach (Project proj in SelectedProjects)
            {
                if (proj.IsProjectFileLocked())
                {
                    m_Logger.Error("DeleteSelectedLocalProjects - Unable to delete lesson. File Locked");

                    string message = LocalisationManager.Instance.Translate("Launcher_Lesson_LessonLockedFileDelete");

                    Data.Instance.ShowPopup(message, null);
                    // Only the first locked project found produces a popup before returning.
                    return;
                }
            }

            foreach (Project p in m_SelectedProjects)
            {
                p.RemoveLocalCommand?.Execute(null);
            }
        }

        public static void FavouriteLesson(Lesson lesson, bool isFavourite)
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            // Favouriting an already favourited lesson leaves the list unchanged but still raises
            // OnFavourite and rewrites the file.
            string lessonId = lesson.AppData.Id;
            if (isFavourite)
            {
                if (!m_FavouriteList.Contains(lessonId))
                {
                    m_FavouriteList.Add(lessonId);
                }
                OnFavourite?.Invoke(lessonId);
            }
            else
            {
                if (m_FavouriteList.Contains(lessonId))
                {
                    m_FavouriteList.Remove(lessonId);
                }
                OnUnfavourite?.Invoke(lessonId);
            }

            UpdateFavouriteFile();
        }

        public static void FavouriteProject(Project project, bool isFavourite)
        {
            if (!VerifyBeforeChange())
            {
                return;
            }

            // Projects are keyed by title, so two projects with the same title share one favourite
            // state.
            string projectId = project.Info.Title;
            if (isFavourite)
            {
                if (!m_FavouriteList.Contains(projectId))
                {
                    m_FavouriteList.Add(projectId);
                }
                OnFavourite?.Invoke(projectId);
            }
            else
            {
                if (m_FavouriteList.Contains(projectId))
                {
                    m_FavouriteList.Remove(projectId);
                }
                OnUnfavourite?.Invoke(projectId);
            }

            UpdateFavouriteFile();
        }

        public static void FetchFavouriteLessons()
        {
            try
            {
                if (!VerifyBeforeChange())
                {
                    return;
                }

                // When no file exists yet the in-memory list is kept and OnFavouriteFetched is not
                // raised.
                if (File.Exists(m_FavouriteLessonsFilePath))
                {
                    // Replaces the list wholesale, discarding any favourites added in memory that
                    // were not yet saved.
                    m_FavouriteList = JsonConvert.DeserializeObject<List<string>>(File.ReadAllText(m_FavouriteLessonsFilePath));

                    OnFavouriteFetched?.Invoke();
                }
            }
            catch (Exception ex)
            {
                m_Logger.Error(string.Format("{0} - Error fetching favourite lessons : {1}", nameof(FetchFavouriteLessons), ex));
            }
        }

        /// <summary>
        /// Uploads a lesson through the lessons API.
        /// </summary>
        /// <param name="lessonToUpload">The lesson to upload</param>
        public static async Task<UploadLessonResponse> UploadLesson(SyviZa.Lessons.Data.Lesson lessonToUpload)
        {
            try
            {
                // The access token is read at call time, so the current session's token is used.
                return await m_LessonsAPI.UploadLessonAsync(lessonToUpload, Data.Instance.AccessToken);
            }
            catch (Exception exception)
            {
                string errorMessage = string.Format("ERROR uploading a lesson {0}: {1}", lessonToUpload.Name, exception);
                var response = new UploadLessonResponse
                {
                    Success = false,
                    Message = errorMessage,
                };

                m_Logger.Error("UploadLesson - " + errorMessage);

                return response;
            }
        }

        /// <summary>
        /// Get an uploaded lesson according to the share id
        /// </summary>
        public static async Task<GetLessonResponse> GetLesson(string shareId)
        {
            try
            {
                return await m_LessonsAPI.GetLessonAsync(shareId, Data.Instance.AccessToken);
            }
            catch (Exception exception)
            {
                var errorMessage = string.Format("ERROR retrieving lesson of id {0}: {1}", shareId, exception);
                var response = new GetLessonResponse
                {
                    Success = false,
                    Message = errorMessage,
                };

                m_Logger.Error("GetLesson - " + errorMessage);

                return response;
            }
        }

        /// <summary>
        /// Retrieves a list of lessons of the given lesson type.
        /// </summary>
        public static async Task<GetLessonsResponse> GetLessonsAsync(GetLessonsQueries.LessonTypes lessonType = GetLessonsQueries.LessonTypes.UserOnly)
        {
            try
            {
                GetLessonsQueries queries = new GetLessonsQueries();
                queries.LessonType = lessonType;
                // Sort order is always ascending. The default type UserOnly is passed to the API as
                // given.
                queries.SortBy = "ascending";

                return await m_LessonsAPI.GetLessonsAsync(queries, Data.Instance.AccessToken);
            }
            catch (Exception exception)
            {
                var errorMessage = string.Format("ERROR retrieving lessons: {0}", exception);
                var response = new GetLessonsResponse()
                {
                    Success = false,
                    Message = errorMessage,
                };
                m_Logger.Error("GetLessonsAsync - " + errorMessage);

                return response;
            }
        }

        /// <summary>
        /// A wrapper of GetLessons, that only fetches lessons owned by a current user.
        /// 
        /// Will trigger a callback that relays the number of uploaded lessons upon success
        /// </summary>
        public static async Task<GetLessonsResponse> GetOwnLessonsAsync()
        {
            // Always requests UserOnly lessons regardless of the default on GetLessonsAsync.
            var getLessonsResponse = await GetLessonsAsync(GetLessonsQueries.LessonTypes.UserOnly);

            // On failure the uploaded count keeps its previous value and no event is raised; the
            // response is returned either way.
            if (getLessonsResponse.Success)
            {
                // A successful response without data counts as zero uploads, e.g. a null Data
                // array sets the count to 0 and still notifies listeners.
                if (getLessonsResponse.Data == null)
                {
                    m_NumOfUploadedLessons = 0;
                    m_Logger.Error("GetOwnLessonsAsync - Uploaded lessons list is null in GetLessons reponse");
                }
                else
                {
                    m_NumOfUploadedLessons = getLessonsResponse.Data.Length;
                }

                OnOwnLessonsFetched?.Invoke(m_NumOfUploadedLessons);
            }
            else
            {
                m_Logger.Error("GetOwnLessonsAsync - Error getting own lessons : " + getLessonsResponse.Message);
            }

            return getLessonsResponse;
        }

        /// <summary>
        /// Attempts to update an existing remote lesson through the lessons API.
        /// </summary>
        public static async Task<GenericLessonResponse> UpdateLesson(string shareId, SyviZa.Lessons.Data.UpdateLesson updateLesson)
        {
            try
            {
                return await m_LessonsAPI.UpdateLessonAsync(shareId, updateLesson, Data.Instance.AccessToken);
            }
            catch (Exception exception)
            {
                var errorMessage = string.Format("ERROR retrieving lesson of id {0}: {1}", shareId, exception);
                var response = new GenericLessonResponse
                {
                    Success = false,
                    Message = errorMessage,
                };
                m_Logger.Error("UpdateLesson - " + errorMessage);

                return response;
            }
        }

        public static async Task<GenericLessonResponse> DeleteRemoteLesson(string lessonShareId)
        {
            try
            {
                // Only the remote lesson is deleted; local selections and favourites are left as
                // they are.
                return await m_LessonsAPI.DeleteLessonAsync(lessonShareId, Data.Instance.AccessToken);
            }
            catch (Exception exception)
            {
                var errorMessage = string.Format("ERROR deleting a lesson {0}: {1}", lessonShareId, exception);
                var response = new GenericLessonResponse
                {
                    Success = false,
                    Message = errorMessage,
                };
                m_Logger.Error("DeleteRemoteLesson - " + errorMessage);

                return response;
            }
        }

        /// <summary>
        /// Does no sharing itself; it only relays the project to OnShareLesson subscribers.
        /// </summary>
        public static void ShareLesson(Project lessonToShare)
        {
            OnShareLesson?.Invoke(lessonToShare);
        }

        private static bool NoLimitOnLessonUpload()
        {
            // A missing licence or missing lesson policies count as limited, so this returns false.
            if(Data.Instance.LicenceInfo?.Policies?.Lessons == null)
            {
                m_Logger.Error("NoLimitOnLessonUpload - Lessons object in LicenceInfo->Policies is null");
                return false;
            }

            // Upload is unlimited only when the licence's maximum upload count equals the shared
            // no-limit constant; any other value means a limit applies.
            return (Data.Instance.LicenceInfo.Policies.Lessons.MaxLessonUploadCount == Shared.Data.CosmosConstants.NoLimitValue);
        }
    }
}
