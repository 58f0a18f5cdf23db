/*
 * Contract for the application listing: it takes query options and a client id rather than a web
 * token, in blocking and Task-based forms.
 */
using System.Threading.Tasks;
using SyviZa.Applications.Data;

namespace SyviZa.Applications {
    internal interface IApplicationsAPI {
        GetApplicationsResponse GetApplications (GetApplicationsQueries queries, string auth0ClientId);
        Task<GetApplicationsResponse> GetApplicationsAsync (GetApplicationsQueries queries, string auth0ClientId);
    }
}
