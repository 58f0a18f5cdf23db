/*
 * HTTP transport shared by the API clients: each verb method forces TLS 1.2, creates a WebRequest
 * for the URL and adds the bearer header when a token is given. It marks the content as JSON and
 * turns the JSON reply into the requested type with Newtonsoft. Get and Delete send no body; Post
 * and Patch first serialize their input into a UTF-8 body. AddAuthorization and the two
 * DeserializeWebResponse helpers carry the steps that all the verbs share.
 */
using SyviZa.Data;
using Newtonsoft.Json;
using System;
using System.Net;
using System.Threading.Tasks;
namespace SyviZa
{
    /// <summary>
    /// Synchronous and async twins share one pattern. Error responses are deserialized into the
    /// same type as success responses. A failure with no response, such as an unreachable host,
    /// throws its WebException to the caller.
    /// </summary>
    internal class WebRequests : IWebRequests
    {
        #region GET
        /// <summary>
        /// Sends a bodyless GET; the empty default token means no Authorization header, which the
        /// unauthenticated callers rely on.
        /// </summary>
        public T Get<T>(string url, string webToken = "")
        {
            // This assigns rather than adds, so the process-wide ServicePointManager setting is
            // reset to TLS 1.2 alone on every call, which affects other WebRequest users in the
            // process too.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                // WebRequest.Create picks the request type from the URL scheme; an http or https
                // URL yields an HttpWebRequest, whose GetResponse throws a WebException on 4xx and
                // 5xx statuses.
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "GET";
                request.ContentType = "application/json";
                WebResponse webResponse = request.GetResponse();
                return DeserializeWebResponse<T>(webResponse);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Reached for status errors such as a 400 or 404 reply: the error body is parsed
                // into T, so the caller inspects the envelope's Success and Errors instead of
                // catching. A body that is not JSON makes JsonConvert throw instead.
                return DeserializeWebResponse<T>(ex.Response);
            }
        }

        /// <summary>
        /// Same GET, with caller-supplied extra headers added after authorization. headers must not
        /// be null, because foreach over a null array throws; an empty array adds nothing.
        /// </summary>
        public T Get<T>(string url, WebRequestHeader[] headers, string webToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                foreach (WebRequestHeader header in headers)
                {
                    // WebHeaderCollection.Add throws ArgumentException for headers that must be
                    // set through properties, such as Content-Type.
                    request.Headers.Add(header.Name, header.Value);
                }
                request.Method = "GET";
                request.ContentType = "application/json";
                WebResponse webResponse = request.GetResponse();
                return DeserializeWebResponse<T>(webResponse);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return DeserializeWebResponse<T>(ex.Response);
            }
        }
        #endregion


        #region POST
        /// <summary>
        /// Serializes data to JSON, writes it as the request body, then reads the reply. The input
        /// and output types are independent, for example a Login in and a LoginResponse out.
        /// </summary>
        public O Post<I, O>(string url, I data, string webToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "POST";
                // Default JsonConvert settings include null properties, so unset fields are sent
                // as JSON null.
                string postData = JsonConvert.SerializeObject(data);
                // ContentLength must be the UTF-8 byte count, not the string length: a body of
                // {"n":"é"} is 9 characters but 10 bytes. It must be set before GetRequestStream
                // is called.
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/json";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;
                // Get the request stream.
                System.IO.Stream dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.
                dataStream.Close();
                // The request stream is closed first, so the full body is sent before the reply is
                // requested.
                WebResponse webResponse = request.GetResponse();

                // The request-stream variable is reused for the response stream, which the using
                // block disposes.
                using (dataStream = webResponse.GetResponseStream())
                {
                    string responseFromServer = new System.IO.StreamReader(dataStream).ReadToEnd();
                    // The body text is already in memory, so the response can be closed before
                    // deserializing.
                    webResponse.Close();
                    return JsonConvert.DeserializeObject<O>(responseFromServer);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // Error replies go through DeserializeWebResponse, which parses the body the same
                // way the success path does inline.
                return DeserializeWebResponse<O>(ex.Response);
            }
        }
        #endregion


        #region DELETE
        /// <summary>
        /// Bodyless DELETE handled like Get; the reply is still parsed into T, so the endpoint's
        /// JSON decides the envelope's contents.
        /// </summary>
        public T Delete<T>(string url, string webToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "DELETE";
                request.ContentType = "application/json";
                WebResponse webResponse = request.GetResponse();
                return DeserializeWebResponse<T>(webResponse);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return DeserializeWebResponse<T>(ex.Response);
            }
        }
        #endregion


        #region PATCH
        /// <summary>
        /// Same steps as Post with the PATCH verb, including the byte-count ContentLength and
        /// closing the request stream before reading the reply.
        /// </summary>
        public O Patch<I, O>(string url, I data, string webToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "PATCH";
                string postData = JsonConvert.SerializeObject(data);
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/json";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;
                // Get the request stream.
                System.IO.Stream dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.
                dataStream.Close();
                WebResponse webResponse = request.GetResponse();

                using (dataStream = webResponse.GetResponseStream())
                {
                    string responseFromServer = new System.IO.StreamReader(dataStream).ReadToEnd();
                    webResponse.Close();
                    return JsonConvert.DeserializeObject<O>(responseFromServer);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return DeserializeWebResponse<O>(ex.Response);
            }
        }
        #endregion

        #region Async
        // GET
        public async Task<T> GetAsync<T>(string url, string webToken = "")
        {
            // Async twin of Get: only GetResponseAsync and the body read are awaited, while the
            // setup steps run synchronously on the caller's thread.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "GET";
                request.ContentType = "application/json";
                // GetResponseAsync faults with the same WebException on status errors, so the
                // filtered catch behaves as it does in Get.
                WebResponse webResponse = await request.GetResponseAsync();
                return await DeserializeWebResponseAsync<T>(webResponse);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return await DeserializeWebResponseAsync<T>(ex.Response);
            }
        }

        /// <summary>
        /// Async twin of the header-taking Get, with the same requirement that headers is not null.
        /// </summary>
        public async Task<T> GetAsync<T>(string url, WebRequestHeader[] headers, string webToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                foreach (WebRequestHeader header in headers)
                {
                    request.Headers.Add(header.Name, header.Value);
                }
                request.Method = "GET";
                request.ContentType = "application/json";
                WebResponse webResponse = await request.GetResponseAsync();
                return await DeserializeWebResponseAsync<T>(webResponse);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return await DeserializeWebResponseAsync<T>(ex.Response);
            }
        }

        // POST
        public async Task<O> PostAsync<I, O>(string url, I data, string webToken = "")
        {
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "POST";
                string postData = JsonConvert.SerializeObject(data);
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/json";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;
                // Get the request stream.
                System.IO.Stream dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.
                dataStream.Close();
                // Only the reply wait and the read are awaited; GetRequestStream and Write above
                // still block the calling thread while the body is sent.
                WebResponse webResponse = await request.GetResponseAsync();

                using (dataStream = webResponse.GetResponseStream())
                {
                    // ReadToEndAsync reads the whole body before the response is closed on the
                    // next line.
                    string responseFromServer = await new System.IO.StreamReader(dataStream).ReadToEndAsync();
                    webResponse.Close();
                    return JsonConvert.DeserializeObject<O>(responseFromServer);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return await DeserializeWebResponseAsync<O>(ex.Response);
            }
        }

        // DELETE
        public async Task<T> DeleteAsync<T>(string url, string webToken = "")
        {
            // Async twin of Delete, with the same filtered catch for status errors.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "DELETE";
                request.ContentType = "application/json";
                WebResponse webResponse = await request.GetResponseAsync();
                return await DeserializeWebResponseAsync<T>(webResponse);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return await DeserializeWebResponseAsync<T>(ex.Response);
            }
        }

        // PATCH
        public async Task<O> PatchAsync<I, O>(string url, I data, string webToken = "")
        {
            // Async twin of Patch; as in PostAsync, the body upload blocks and only the reply is
            // awaited.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

            try
            {
                WebRequest request = WebRequest.Create(url);
                AddAuthorization(request, webToken);
                request.Method = "PATCH";
                string postData = JsonConvert.SerializeObject(data);
                byte[] byteArray = System.Text.Encoding.UTF8.GetBytes(postData);

                // Set the ContentType property of the WebRequest.
                request.ContentType = "application/json";
                // Set the ContentLength property of the WebRequest.
                request.ContentLength = byteArray.Length;
                // Get the request stream.
                System.IO.Stream dataStream = request.GetRequestStream();
                // Write the data to the request stream.
                dataStream.Write(byteArray, 0, byteArray.Length);
                // Close the Stream object.
                dataStream.Close();
                WebResponse webResponse = await request.GetResponseAsync();

                using (dataStream = webResponse.GetResponseStream())
                {
                    string responseFromServer = await new System.IO.StreamReader(dataStream).ReadToEndAsync();
                    webResponse.Close();
                    return JsonConvert.DeserializeObject<O>(responseFromServer);
                }
            }
            catch (WebException ex) when (ex.Response != null)
            {
                return await DeserializeWebResponseAsync<O>(ex.Response);
            }
        }
        #endregion

        #region Private
        /// <summary>
        /// Adds "Bearer " plus the token as Authorization when the token has non-whitespace text;
        /// null, empty or blank tokens add nothing. Example: token abc gives Authorization: Bearer
        /// abc.
        /// </summary>
        private void AddAuthorization(WebRequest request, string webToken)
        {
            if (string.IsNullOrWhiteSpace(webToken))
                return;

            request.Headers.Add("Authorization", "Bearer " + webToken);
            if (request.RequestUri.IsLoopback)
                request.Headers.Add("X-Edify-UserAuthorization", "Bearer " + webToken);
        }

        /// <summary>
        /// Reads the whole response body as text and parses it as T with JsonConvert, for success
        /// and error replies alike. The using block disposes the response stream once the text is
        /// read.
        /// </summary>
        private T DeserializeWebResponse<T>(WebResponse response)
        {
            using (System.IO.Stream dataStream = response.GetResponseStream())
            {
                return JsonConvert.DeserializeObject<T>(new System.IO.StreamReader(dataStream).ReadToEnd());
            }
        }

        /// <summary>
        /// Async version of DeserializeWebResponse; only the text read is awaited, and the JSON
        /// parse runs synchronously.
        /// </summary>
        private async Task<T> DeserializeWebResponseAsync<T>(WebResponse response)
        {
            using (System.IO.Stream responseStream = response.GetResponseStream())
            {
                return JsonConvert.DeserializeObject<T>(await new System.IO.StreamReader(responseStream).ReadToEndAsync());
            }
        }
        #endregion
    }
}
