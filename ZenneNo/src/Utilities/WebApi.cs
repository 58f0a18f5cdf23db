/*
 * Blocking HTTP helpers for the login, profile, app-version and token-check endpoints. Login posts
 * JSON credentials and returns the raw response body. GetAppsList turns the version list into
 * Versions.Application objects, or null on any failure. Exceptions from the other calls reach the
 * caller.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using ZenneNo.Versions;

namespace ZenneNo.Utilities
{
    public class WebApi
    {
        private static readonly string m_LoginUrl = "https://members.example/api/MemberApi";
        private static readonly string m_CheckJwtUrl = "https://members.example/umbraco/BackOffice/Api/MemberApi/SimpleDecode/";
        private static readonly string m_AppVersionsUrl = "https://www.vendor.example/umbraco/api/appversion/index";
        private static readonly string m_ProfileUrl = "https://members.example/api/ProfileApi";

        public static string Login(string username, string password)
        {
            WebRequest request = WebRequest.Create(m_LoginUrl);
            request.Method = "POST";

            // The anonymous object serialises to a body such as {"username":"a","password":"b"}.
            string postData = JsonConvert.SerializeObject(new { username, password });
            byte[] byteArray = Encoding.UTF8.GetBytes(postData);
            request.ContentType = "application/json";
            // The length is the UTF-8 byte count, not the character count; for example, "é" counts
            // as 2.
            request.ContentLength = byteArray.Length;
            Stream dataStream = request.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();

            WebResponse response = request.GetResponse();

            // the token data is finally retrieved
            string data = "";
            using (Stream responseStream = response.GetResponseStream())
            {
                data = new StreamReader(responseStream).ReadToEnd();
            }

            response.Close();

            // The whole body is returned unparsed; the caller extracts the token from it.
            return data;
        }

        public static void GetProfile(string webToken)
        {
            WebRequest request = WebRequest.Create(m_ProfileUrl);
            request.ContentType = "application/json";
            // Sends the token as a header of the form Authorization: Bearer followed by the token.
            request.Headers.Add("Authorization", string.Format("Bearer {0}", webToken));
            request.Method = "GET";


            using (Stream responseStream = request.GetResponse().GetResponseStream())
            {
                string data = new StreamReader(responseStream).ReadToEnd();
            }
        }

        // Retrieves the list of available applications from the server, or null on failure
        public static List<Versions.Application> GetAppsList()
        {
            // This setting is process-wide, so it applies to every later request the application
            // makes, not only this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;

            WebRequest request = WebRequest.Create(m_AppVersionsUrl);
            request.Method = "GET";

            try {
                using (Stream responseStream = request.GetResponse().GetResponseStream())
                {
                    // The body must be a JSON array for this deserialisation to succeed.
                    return JsonConvert.DeserializeObject<List<Versions.Application>>(new StreamReader(responseStream).ReadToEnd());
                }
            }
            catch (System.Exception) {
                // Network, HTTP and JSON errors all end up here, so callers must check for null.
                return null;
            }
        }

        // Contacts the token check endpoint; the token is not sent yet and the result is always false
        public static bool ValidateWebToken(string token)
        {
            WebRequest request = WebRequest.Create(m_CheckJwtUrl);
            // The cast is needed because Accept exists only on HttpWebRequest.
            HttpWebRequest httpRequest = (HttpWebRequest)request;

            request.Method = "POST";
            httpRequest.Accept = "application/json";

            Stream dataStream = request.GetResponse().GetResponseStream();
            dataStream.Close();

            return false;

        }
    }
}
