using System;
using System.Net;

namespace ZenneNo
{
    /// <summary>
    /// Result of an upload or download through AzureHandler. Uri is the uploaded file's address.
    /// </summary>
    public class AzureResponse
    {
        public bool Success { get; set; }
        public HttpStatusCode StatusCode { get; set; }
        public Uri Uri { get; set; }
    }
}
