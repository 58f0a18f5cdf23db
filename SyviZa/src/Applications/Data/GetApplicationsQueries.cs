/*
 * Query options for the application listing: AppId is optional, and SortBy is always sent.
 */
namespace SyviZa.Applications.Data {
    public struct GetApplicationsQueries {
        public string AppId { get; set; }
        public string SortBy { get; set; }
    }
}
