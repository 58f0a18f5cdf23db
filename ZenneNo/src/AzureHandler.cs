using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Azure;
using Azure.Core;
using Azure.Storage.Files.DataLake;
using Azure.Storage;
using Azure.Storage.Files.DataLake.Models;
using Serilog;

namespace ZenneNo
{
    public class AzureHandler
    {
        private string m_FileName;
        private string m_FileSystemName;
        private string m_DirectoryName;
        private string m_Signature;
        private CancellationTokenSource m_CancellationSource = null;

        private readonly ILogger m_Logger;

        public AzureHandler( ILogger logger = null)
        {
            m_Logger = logger ?? Logger.LauncherLoggerFactory.GetLogger<AzureHandler>();
        }

        /// <summary>
        /// Uploads the file to the baseUrl specified.
        /// </summary>
        /// <param name="pathOfUploadFile">Full path of the file to upload</param>
        /// <param name="progressHandler">Handler to monitor the upload progress. It is updated progess/Length/1</param>
        /// <returns>Response from the server</returns>
        public async Task<AzureResponse> UploadFile(Uri baseUrl, string fileToken, string filename, string pathOfUploadFile, Action<float> progressHandler = null)
        {
            AzureResponse response = CacheRequiredProperties(baseUrl, fileToken, filename);
            if (!response.Success)
                return response;
                
            return await Upload( pathOfUploadFile, progressHandler );
        }

        /// <summary>
        /// Downloads the file to the temporary folder.
        /// </summary>
        /// <param name="baseUrl">Full path of the folder of the file to download</param>
        /// <param name="filename">Filename of the file to download</param>
        /// <param name="progressHandler">Handler to monitor the download progress</param>
        /// <returns>Response from the server</returns>
        public async Task<AzureResponse> DownloadFile(Uri baseUrl, string fileToken, string filename, Action<float> progressHandler)
        {
            AzureResponse response = CacheRequiredProperties(baseUrl, fileToken, filename);
            if (!response.Success)
                return response;

            return await Download( filename, progressHandler );
        }

        /// <summary>
        /// Downloads the file to the temporary folder.
        /// </summary>
        /// <param name="filename">Filename of the file to download</param>
        /// <param name="localFileName">Filename used in the local system. This is needed as the avatar server returns some other filename</param>
        /// <param name="progressHandler">Handler to monitor the download progress</param>
        /// <returns>Response from the server</returns>
        public async Task<AzureResponse> DownloadFile(Uri baseUrl, string fileToken, string filename, string localFileName, Action<float> progressHandler = null)
        {
            AzureResponse response = CacheRequiredProperties(baseUrl, fileToken, filename);
            if (!response.Success)
                return response;

            return await Download(localFileName, progressHandler);
        }

        /// <summary>
        /// This method retries the upload process after an upload fails. It performs the same method as UploadFile
        /// using the cached values
        /// </summary>
        /// <param name="pathOfUploadFile">Full path of the file to upload</param>
        /// <param name="progressHandler">Handler to monitor the upload progress</param>
        public async Task<AzureResponse> RetryUploadFile(string pathOfUploadFile, Action<float> progressHandler)
        {
            if (string.IsNullOrEmpty(m_FileSystemName))
                return new AzureResponse() { Success = false, StatusCode = HttpStatusCode.Unauthorized };

            return await Upload(pathOfUploadFile, progressHandler);
        }

        /// <summary>
        /// Retrys the download process after a download fails. It performs the same method as DownloadFile
        /// using the cached values
        /// </summary>
        /// <param name="filename">Filename of the file to download</param>
        /// <param name="downloadDirectory">Local directory to save the file to</param>
        /// <param name="progressHandler">Handler to monitor the download progress</param>
        public async Task<AzureResponse> RetryDownloadFile(string filename, string downloadDirectory, Action<float> progressHandler)
        {
            if( string.IsNullOrEmpty(m_FileSystemName) )
                return new AzureResponse() { Success = false, StatusCode = HttpStatusCode.Unauthorized };

            return await Download(filename, progressHandler);
        }

        /// <summary>
        /// Cancels the current ongoing process.
        /// </summary>
        public void CancelProcess()
        {
            if ( m_CancellationSource != null ) 
                m_CancellationSource.Cancel();

            Cleanup();
        }

        private async Task<AzureResponse> Upload(string pathOfUploadFile, Action<float> progressHandler)
        {
            try
            {
                DataLakeClientOptions clientOptions = new DataLakeClientOptions(DataLakeClientOptions.ServiceVersion.V2021_08_06);
                clientOptions.Retry.MaxRetries = 3;
                clientOptions.Retry.Delay = TimeSpan.FromSeconds(5);
                clientOptions.Retry.Mode = RetryMode.Exponential;

                DataLakeFileSystemClient fileSystemClient = new DataLakeFileSystemClient(new Uri(m_FileSystemName), new AzureSasCredential(m_Signature), clientOptions);

                DataLakeDirectoryClient directoryClient = fileSystemClient.GetDirectoryClient(m_DirectoryName);
                DataLakeFileClient fileClient = directoryClient.GetFileClient(m_FileName);
                using (var fileStream = new System.IO.FileStream(pathOfUploadFile, System.IO.FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Progress can be reported after the stream is disposed, so its length is read now
                    float fileLength = fileStream.Length;
                    m_CancellationSource = new CancellationTokenSource();

                    CancellationToken cancellationToken = m_CancellationSource.Token;
                    cancellationToken.Register(() =>
                    {
                        fileClient = null;
                    });

                    var uploadProgress = new Progress<long>(delegate (long bytes)
                    {
                        progressHandler?.Invoke(((bytes / fileLength) * 100.0f) - 1f);
                    });

                    var transferOptions = new StorageTransferOptions
                    {
                        // Set the size of the chunk you'll send each time you call Write.
                        InitialTransferSize = 8000000,
                        // Set the maximum number of bytes in a buffer.
                        MaximumTransferSize = 8000000
                    };

                    await fileClient.UploadAsync(fileStream, httpHeaders: null, conditions: null, progressHandler: uploadProgress, transferOptions: transferOptions, cancellationToken);

                    Cleanup();
                    return new AzureResponse() { Success = true, Uri = fileClient.Uri, StatusCode = HttpStatusCode.OK };
                }
            }
            catch (WebException ex)
            {
                return DealWithException( ex);
            }
            catch (Exception ex)
            {
                // The storage client throws its own exceptions, and a cancel throws one too
                m_Logger.Error($"{nameof(Upload)} - {ex}");
                Cleanup();

                return new AzureResponse() { Success = false, StatusCode = ex is RequestFailedException failed ? (HttpStatusCode)failed.Status : HttpStatusCode.NoContent };
            }
        }

        private async Task<AzureResponse> Download(string localFilename, Action<float> progressHandler)
        {
            string tempFilePath = System.IO.Path.GetTempPath() + "/" + localFilename;
            DeleteTempFile(tempFilePath);

            try
            {
                m_CancellationSource = new CancellationTokenSource();
                CancellationToken cancellationToken = m_CancellationSource.Token;

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using (var client = new WebClient())
                {
                    cancellationToken.Register(() =>
                    {
                        client.CancelAsync();
                    });

                    client.DownloadProgressChanged += (sender, e) =>
                    {
                        progressHandler?.Invoke(e.ProgressPercentage);
                    };

                    string downloadURL = m_FileSystemName + "/" + m_DirectoryName + "/" + m_FileName + "?" + m_Signature;
                    await client.DownloadFileTaskAsync((downloadURL), tempFilePath);
                }

                progressHandler?.Invoke(100.0f);
                Cleanup();

                return new AzureResponse() { Success = true, StatusCode = HttpStatusCode.OK };
            }
            catch (WebException ex)
            {
                DeleteTempFile( tempFilePath );
                return DealWithException( ex);
            }
        }

        private void Cleanup()
        {
            if ( m_CancellationSource != null)
            {
                m_CancellationSource.Dispose();
                m_CancellationSource = null;
            }
        }

        private AzureResponse DealWithException(WebException ex)
        {
            m_Logger.Error($"{nameof(DealWithException)} - {ex}");
            Cleanup();

            return new AzureResponse()
            {
                Success = false,
                StatusCode = ex.Response != null ? ((HttpWebResponse)ex.Response).StatusCode : HttpStatusCode.NoContent
            };
        }

        private AzureResponse CacheRequiredProperties(Uri baseUrl, string fileToken, string filename)
        {
            string url = baseUrl.AbsoluteUri;
            int directoryStart = url.LastIndexOf("/");
            if (directoryStart < 0)
            {
                m_Logger.Error($"{nameof(CacheRequiredProperties)} - ERROR processing {filename}, Directory name not found");
                return new AzureResponse() { Success = false, StatusCode = HttpStatusCode.BadRequest };
            }

            m_FileName = filename;
            m_FileSystemName = url.Substring(0, directoryStart);
            m_DirectoryName = url.Substring(directoryStart + 1);
            m_Signature = fileToken;

            m_Logger.Information($"{nameof(CacheRequiredProperties)} - Finished caching properties : [{m_FileName}] - [{m_FileSystemName}] - [{m_DirectoryName}] ");
            return new AzureResponse() { Success = true };
        }

        private void DeleteTempFile(string tempFilePath)
        {
            if (System.IO.File.Exists(tempFilePath))
                System.IO.File.Delete(tempFilePath);
        }
    }
}
