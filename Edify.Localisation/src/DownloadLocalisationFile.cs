using System;
using System.ComponentModel;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using System.Security.Cryptography;

namespace Edify.Localisation
{
    /// <summary>
    /// Downloads a file only when the local copy is missing or its MD5 differs from the server's
    /// Content-MD5 header, reporting progress and completion through the two actions.
    /// </summary>
    public class DownloadLocalisationFile
    {
        #region Variables

        public Action<bool> DownloadsCompleted;
        public Action<int> DownloadsPercentage;

        private readonly WebClient m_Client = new WebClient();

        #endregion

        #region Constructors

        public DownloadLocalisationFile() { }

        /// <summary>
        /// The supplied client is shared; its event handlers are attached per download and detached
        /// afterwards.
        /// </summary>
        public DownloadLocalisationFile(WebClient client) { m_Client = client; }

        #endregion

        #region File Handling

        /// <summary>
        /// Determines If Should Download
        /// </summary>
        /// <returns>The file from URL to local path.</returns>
        /// <param name="jsonURL">URL.</param>
        /// <param name="downloadLocation">Local path.</param>
        public async Task FetchFile(string jsonURL, string downloadLocation)
        {
            try
            {
                // Any failure, including hash lookups, is rethrown wrapped, so a caller never sees
                // a silent skip.
                if (CheckIfShouldDownload(jsonURL, downloadLocation))
                {
                    await DownloadFile(jsonURL, downloadLocation);
                }
            }
            catch (Exception e) { ErrorHandler.ThrowError(string.Format("{0} - Error downloading file : {1}", "FetchFile", e)); }
        }

        /// <summary>
        /// Determines If Should Download a File
        /// </summary>
        /// <returns><c>true</c>, if should download was checked, <c>false</c> otherwise.</returns>
        /// <param name="url">URL.</param>
        /// <param name="localPath">Local path.</param>
        bool CheckIfShouldDownload(string url, string localPath)
        {
            // A missing file always downloads without contacting the server for a hash.
            if (!File.Exists(localPath)) { return true; }
            var localMd5 = GetLocalMD5(localPath);
            var remoteMd5 = GetRemoteMD5(url);
            // Both sides are Base64 MD5 strings; a server that sends no Content-MD5 gives null,
            // which never equals a local hash, so the file downloads every time.
            return localMd5 != remoteMd5;
        }

        /// <summary>
        /// Gets the MD5 from the cloud.
        /// </summary>
        /// <returns>The cloud MD5.</returns>
        /// <param name="url">URL.</param>
        static string GetRemoteMD5(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                // A HEAD request fetches headers only, so the comparison costs no body transfer.
                request.Method = "Head";
                using (var response = request.GetResponse()) { return response.Headers.Get("Content-MD5"); }
            }
            catch (WebException e) {
                ErrorHandler.ThrowError(string.Format("{0} - Error getting remote md5 : {1}", "GetRemoteMD5", e));
                return null;
            }

        }

        static string GetLocalMD5(string filename)
        {

            try
            {
                using (var sourceMD5 = MD5.Create())
                using (var stream = File.OpenRead(filename))
                {
                    // Base64 of the raw 16-byte hash matches the encoding Content-MD5 uses, giving
                    // 24 characters.
                    return Convert.ToBase64String(sourceMD5.ComputeHash(stream));
                }
            }
            catch(Exception e)
            {
                ErrorHandler.ThrowError(string.Format("{0} - Error getting local md5 : {1}", "GetLocalMD5", e));
                return null;
            }
        }

        #endregion

        #region Download

        /// <summary>
        /// Downloads a file
        /// </summary>
        /// <returns>The file.</returns>
        /// <param name="jsonURL">URL.</param>
        /// <param name="downloadLocation">Local path.</param>
        private async Task DownloadFile(string jsonURL, string downloadLocation)
        {
            Uri URI = new Uri(jsonURL);
            string downloadFolder = Path.GetDirectoryName(downloadLocation);

            // The target folder is created on demand since WebClient will not create it. A bare
            // file name has no folder part and lands in the working folder.
            if(!string.IsNullOrEmpty(downloadFolder) && !Directory.Exists(downloadFolder))
                Directory.CreateDirectory(downloadFolder);

            // Handlers are attached only for the duration of this download so repeated calls do
            // not stack duplicate callbacks on the shared client.
            m_Client.DownloadProgressChanged += Client_DownloadProgressChanged;
            m_Client.DownloadFileCompleted += Client_DownloadFileCompleted;

            try
            {
                await m_Client.DownloadFileTaskAsync(URI, downloadLocation);
            }
            finally
            {
                // Detached whether the download succeeds or throws.
                m_Client.DownloadProgressChanged -= Client_DownloadProgressChanged;
                m_Client.DownloadFileCompleted -= Client_DownloadFileCompleted;
            }
        }

        void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            DownloadsPercentage?.Invoke(e.ProgressPercentage);
        }

        void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            // Cancelled or failed transfers report false; only a clean finish reports true.
            if (e.Error != null) { DownloadsCompleted?.Invoke(false); return; }
            DownloadsCompleted?.Invoke(true);
        }

        #endregion
    }
}
