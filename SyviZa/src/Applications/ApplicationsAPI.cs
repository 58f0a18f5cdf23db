/*
 * Fetches application listings from the "applications" endpoint. Instead of a web token, it sends
 * the caller's client id in a custom client-authorization header and appends a query string built
 * from GetApplicationsQueries. The blocking and async calls share both helpers.
 */
using System.Threading.Tasks;
using SyviZa.Applications.Data;
using SyviZa.Data;

namespace SyviZa.Applications {
    public class ApplicationsAPI : BaseAPI, IApplicationsAPI {
        public ApplicationsAPI (string publicAPIBaseURL) : base (publicAPIBaseURL) { }

        // Get Applications

        public GetApplicationsResponse GetApplications (GetApplicationsQueries queries, string auth0ClientId) {
            // sortBy is always present in the query string.
            return m_WebRequests.Get<GetApplicationsResponse> (GenerateWebRequestURL ("applications") + GenerateQueryString (queries), GetWebRequestHeaders (auth0ClientId));
        }

        public async Task<GetApplicationsResponse> GetApplicationsAsync (GetApplicationsQueries queries, string auth0ClientId) {
            return await m_WebRequests.GetAsync<GetApplicationsResponse> (GenerateWebRequestURL ("applications") + GenerateQueryString (queries), GetWebRequestHeaders (auth0ClientId));
        }
        /// <summary>
        /// Builds a fresh one-element header array on each call, carrying the client id unchanged.
        /// </summary>
        private WebRequestHeader[] GetWebRequestHeaders (string auth0ClientId) {
            return new WebRequestHeader[1] {
                new WebRequestHeader () {
                Name = "X-Dorteto-ClientAuthorization",
                Value = auth0ClientId
                }
            };
        }
        /// <summary>
        /// Example: AppId "abc" with SortBy "name" gives "?appId=abc&amp;sortBy=name", while a
        /// null, empty or whitespace AppId gives "?sortBy=name". Values are inserted as given, and
        /// a null SortBy concatenates as empty, giving "sortBy=".
        /// </summary>
        private string GenerateQueryString (GetApplicationsQueries queries) {
            string queryString = "?";
            if (! string.IsNullOrWhiteSpace (queries.AppId)) {
                queryString += "appId=" + queries.AppId + "&";
            }
            queryString += "sortBy=" + queries.SortBy;
            return queryString;
        }
    }
}
