/*
 * Base of the API clients: each instance creates its own WebRequests and builds endpoint URLs as
 * base URL, slash, endpoint name, so base B with "event" gives B/event.
 */
namespace SyviZa
{
    public class BaseAPI
    {
        internal WebRequests m_WebRequests;
        internal string m_PublicAPIBaseURL;
        public BaseAPI(string publicAPIBaseURL)
        {
            m_WebRequests = new WebRequests();
            m_PublicAPIBaseURL = publicAPIBaseURL;
        }

        internal string GenerateWebRequestURL(string endpointName)
        {
            return m_PublicAPIBaseURL + "/" + endpointName;
        }
    }
}
