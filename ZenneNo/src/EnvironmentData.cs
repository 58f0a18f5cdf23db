/*
 * Works out which downloadable environments a saved lesson archive needs, and fetches any that are
 * not yet on disk into a shared asset-bundle folder under the common application data directory.
 * The constructor builds the catalogue once. It merges a default list fetched through WebApi with
 * a local custom list, and records every entry whose config and asset bundle files both exist as
 * already downloaded. DownloadRequiredEnvironments reads the archive's session data, drops the
 * built-in names, and fetches each remaining environment in turn as a config file plus an asset
 * bundle. Callers share state through the downloaded list and through a dictionary of in-progress
 * downloads, which holds requester counts and cancellation sources. CancelProcess and
 * CancelAllProcesses use that dictionary to stop work.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using ZenneNo.Shared;
using ZenneNo.Shared.Utilities;
using ZenneNo.Shared.Archive;
using Serilog;
using Data = ZenneNo.Shared.Data;
using Utilities = ZenneNo.Shared.Utilities.Utilities;
using WebApi = ZenneNo.Shared.Utilities.WebApi;
using Newtonsoft.Json;

namespace ZenneNo
{
    public class EnvironmentData
    {
        /// <summary>
        /// Set by CancelAllProcesses and cleared at the start of each DownloadRequiredEnvironments
        /// call; downloads check it between steps.
        /// </summary>
        private bool m_CancelProcesses = false;

        private readonly ILogger m_Logger;

        /// <summary>
        /// Display names that are never downloaded; they are matched exactly and case-sensitively
        /// against the names read from the archive.
        /// </summary>
        private readonly string[] m_BuiltInEnvironments = { "Blank", "Dark Environment", "Holodeck", "Lecture Theatre 1", "Lecture Theatre 2", "Lecture Theatre 3" };
        private readonly string m_EnvironmentsURL = "https://assets.example/content-library/Environments/EdifyEnvironments.json";
        /// <summary>
        /// Looked up directly inside the asset-bundle folder returned by GetAssetBundlePath.
        /// </summary>
        private readonly string m_EdifyCustomEnvironmentsFileName = "EdifyCustomEnvironments.json";

        private AssetBundleCollection m_AllAvailableEnvironments = new AssetBundleCollection();
        /// <summary>
        /// Sets whose files are on disk, filled at start-up by CollateAvailableEnvironments and
        /// after each finished download.
        /// </summary>
        private List<AssetBundleSet> m_DownloadedEnvironments = new List<AssetBundleSet>();
        /// <summary>
        /// Sets being fetched right now. An entry is added when a download starts and removed when
        /// it ends or is cancelled, and waiting requesters poll for that removal.
        /// </summary>
        private Dictionary<AssetBundleSet, DownloadHelpers> m_DownloadingEnvironments = new Dictionary<AssetBundleSet, DownloadHelpers>();

        public EnvironmentData( ILogger logger = null)
        {
            m_Logger = logger ?? Logger.LauncherLoggerFactory.GetLogger<EnvironmentData>();

            // Runs in the constructor, so the catalogue and the downloaded list exist before any
            // download request.
            CollateAvailableEnvironments();
        }

        public async Task<ReturnTypes> DownloadRequiredEnvironments(string filePath, Action<float> progressHandler)
        {
            m_CancelProcesses = false;

                // A missing, unloadable or malformed archive returns Failed before any download
                // starts.
                var (success, envionmentsList) = await GetRequiredEnvironmentsFromArchive(filePath);
            if (!success)
                return ReturnTypes.Failed;

            RemoveBuiltInEnvironments(ref envionmentsList);
            int envListCount = envionmentsList.Count;
            // A lesson that uses only built-in environments succeeds at once, without reporting
            // any progress.
            if (envListCount == 0)  //No environments to download
                return ReturnTypes.Success;

            // Each environment gets an integer share of a 0-100 range. For example, 3 environments
            // get 33 each, and the final report is 2*33+33 = 99.
            int maxProgressPerEnv = 100 / envListCount;

            for (int i = 0; i < envListCount; i++)
            {
                string env = envionmentsList[i];
                // Environments are matched by display name; a name missing from the catalogue is
                // logged and skipped rather than failing the whole call.
                AssetBundleSet environment = m_AllAvailableEnvironments?.AssetBundleSets.FirstOrDefault(x => x.DisplayName == env);
                if (environment == null)
                {
                    m_Logger.Warning($"{nameof(DownloadRequiredEnvironments)} - Environment not available : {env}");
                    continue;
                }

                if (m_DownloadedEnvironments.Contains(environment))
                    continue;

                // Another call is already fetching this set, so this call registers as an extra
                // requester and waits instead of starting a second download into the same files.
                if (m_DownloadingEnvironments.TryGetValue(environment, out DownloadHelpers helper))
                {
                    helper.NumOfRequesters++;
                    // DownloadHelpers is a struct, so the incremented copy has to be written back
                    // or the count change is lost.
                    m_DownloadingEnvironments[environment] = helper;

                    // The files are there only once the other requester's download has ended
                    while (m_DownloadingEnvironments.ContainsKey(environment))
                        await Task.Delay(500);

                    // The other download ended without adding the set, so it failed or was
                    // cancelled; the cancel flag decides which of the two results is reported.
                    if (!m_DownloadedEnvironments.Contains(environment))
                        return m_CancelProcesses ? ReturnTypes.Cancelled : ReturnTypes.Failed;
                }
                else
                {
                    int maxProgressPrevIteration = i * maxProgressPerEnv;
                    // Progress arrives as 0-100 for one environment and is scaled by the
                    // environment count. For example, with 4 environments, 60 on the second one (i
                    // = 1) reports 25 + 60/4 = 40.
                    ReturnTypes downloadResult = await DownloadEdifyEnvironment(environment, (progress) =>
                    {
                        progressHandler?.Invoke(maxProgressPrevIteration + progress / envListCount);
                    });

                    if (downloadResult != ReturnTypes.Success)
                        return downloadResult;

                    progressHandler?.Invoke(maxProgressPrevIteration + maxProgressPerEnv);

                    // A cancellation noticed after the final environment is ignored, because
                    // everything needed is already on disk.
                    if (m_CancelProcesses && i < envListCount - 1)  //The process is being cancelled AND THIS WAS NOT THE LAST ELEMENT
                        return ReturnTypes.Cancelled;
                }
            }

            return ReturnTypes.Success;
        }

        public void CancelAllProcesses()
        {
            // The flag is set first so that loops and downloads which check it between steps stop
            // too, not only the active web requests.
            m_CancelProcesses = true;
            foreach (var d in m_DownloadingEnvironments)
            {
                // Cancelling the token triggers the WebClient.CancelAsync callback registered in
                // DownloadFile.
                d.Value.CancellationTokenSource.Cancel();
                d.Value.CancellationTokenSource.Dispose();
            }

            // Clearing the dictionary releases callers polling in DownloadRequiredEnvironments;
            // they then find the set not downloaded and return Cancelled.
            m_DownloadingEnvironments.Clear();
        }

        /// <summary>
        /// Callers cannot await this async void method. It reads the archive again to find which
        /// in-progress downloads belong to that lesson.
        /// </summary>
        public async void CancelProcess(string filePath)
        {
            var (success, envionmentsList) = await GetRequiredEnvironmentsFromArchive(filePath);
            if (!success)
                return;

            RemoveBuiltInEnvironments(ref envionmentsList);
            foreach (string env in envionmentsList)
            {
                AssetBundleSet environment = m_DownloadingEnvironments.Keys.FirstOrDefault(x => x.DisplayName == env);
                if (environment == null)
                    continue;

                DownloadHelpers helper = m_DownloadingEnvironments[environment];

                // A shared download is cancelled only when its last requester withdraws. For
                // example, two lessons waiting on one set drop the count from 2 to 1, and the
                // download keeps running.
                helper.NumOfRequesters--;
                if (helper.NumOfRequesters == 0)
                {
                    helper.CancellationTokenSource.Cancel();
                    helper.CancellationTokenSource.Dispose();

                    m_DownloadingEnvironments.Remove(environment);
                }
                else
                    m_DownloadingEnvironments[environment] = helper;
            }
        }

        private void RemoveBuiltInEnvironments(ref List<string> environemnts) 
        {
            // Removes the names in place, so the caller's list loses its built-in names.
            environemnts.RemoveAll(x => m_BuiltInEnvironments.Contains(x));
        }

        private async Task<(bool, List<string>)> GetRequiredEnvironmentsFromArchive(string filePath)
        {
            if (!File.Exists(filePath))
                return (false, null);

            SessionArchive sessionArchive = new SessionArchive(filePath);
            try
            {
                // A false result or an exception from loading both close the archive and report
                // failure.
                if (!await sessionArchive.LoadAsync())
                {
                    sessionArchive.Close();
                    return (false, null);
                }

                string jsonContents = Data.LoadJsonFromArchive(sessionArchive, SessionArchive.SessionData_Path);
                // Empty JSON content is treated as missing session data.
                if (jsonContents == string.Empty)
                {
                    sessionArchive.Close();
                    return (false, null);
                }

                SessionData sessionData = JsonConvert.DeserializeObject<SessionData>(jsonContents);

                List<string> environments = new List<string>();
                foreach (ZoneInfo zone in sessionData.ZonesList)
                {
                    // Takes the first item list in each zone whose first object is an AssetBundle
                    // file, and uses its dictionary key as the environment name. A zone without
                    // such a list yields a default pair with a null key.
                    KeyValuePair<string, List<SessionSerializableObject>> environmentItem = zone.Items.FirstOrDefault(x => x.Value.Count > 0 && x.Value[0].FileType == FileTypes.AssetBundle);
                    // Duplicates are dropped, so two zones using the same environment download it
                    // once.
                    if (environmentItem.Key != null && environmentItem.Key != "" && !environments.Contains(environmentItem.Key))
                        environments.Add(environmentItem.Key);
                }

                sessionArchive.Close();

                return (true, environments);
            }
            catch (Exception e)
            {
                sessionArchive.Close();
                m_Logger.Error($"{nameof(GetRequiredEnvironmentsFromArchive)} - Error getting required environments for lesson in path {filePath} : {e}");
                return (false, null);
            }
        }

        private void CollateAvailableEnvironments()
        {
            string appdataPath = GetAssetBundlePath();

            // Either list may come back null; MergeEnvironmentLists handles each combination.
            AssetBundleCollection defaultEnvs = WebApi.GetEnvironmentAssetBundleDetails(m_EnvironmentsURL);
            AssetBundleCollection customEnvs = LoadEnvironmentDetails(Path.Combine(appdataPath, m_EdifyCustomEnvironmentsFileName));
            if (customEnvs != null)
            {
                foreach (AssetBundleSet env in customEnvs.AssetBundleSets)
                {
                    // Custom sets with a CustomID get Config and AssetBundle rewritten to full
                    // paths inside their own subfolder.
                    if (!string.IsNullOrWhiteSpace(env.CustomID))
                    {
                        string folderPath = Path.Combine(appdataPath, env.CustomID);
                        env.Config = Path.Combine(folderPath, env.Config);
                        env.AssetBundle = Path.Combine(folderPath, env.AssetBundle);
                    }
                }
            }

            m_AllAvailableEnvironments = MergeEnvironmentLists(defaultEnvs, customEnvs);

            // Check which EDIFY environments have already been downloaded
            if( m_AllAvailableEnvironments != null )
            {
                foreach (AssetBundleSet set in m_AllAvailableEnvironments.AssetBundleSets)
                {
                    string path = appdataPath;
                    if (!string.IsNullOrWhiteSpace(set.CustomID))
                    {
                        path = Path.Combine(path, set.CustomID);
                    }

                    // Path.Combine returns its second argument when that argument is rooted, so
                    // the full paths rewritten above for custom sets pass through unchanged here.
                    string configPath = Path.Combine(path, set.Config);
                    string assetBundlePath = Path.Combine(path, set.AssetBundle);

                    //If we have both parts of the EDIFY environment ex: Config and AssetBundle then they've been downloaded already
                    if (File.Exists(configPath) && File.Exists(assetBundlePath))
                    {
                        m_DownloadedEnvironments.Add(set);
                    }
                }
            }
        }

        /// <summary>
        /// Downloads an EDIFY environment. This includes both the Config file and the content archive.
        /// </summary>
        /// <param name="set">The asset bundle set to download</param>
        /// <param name="progressHandler">Method to report the downloading progress</param>
        /// <returns>Result of downloading the environment</returns>
        private async Task<ReturnTypes> DownloadEdifyEnvironment(AssetBundleSet set, Action<int> progressHandler)
        {
            string assetBundleRoot = GetAssetBundlePath();
            string downloadDir = assetBundleRoot;

            if (!string.IsNullOrWhiteSpace(set.CustomID))
            {
                downloadDir = Path.Combine(downloadDir, set.CustomID);
                // CustomID is read from a JSON file, so the resolved folder must stay under the
                // asset-bundle root. A value that climbs out with parent-directory segments fails
                // here.
                if (!IsInsideFolder(downloadDir, assetBundleRoot))
                {
                    m_Logger.Error($"{nameof(DownloadEdifyEnvironment)} - Environment folder is outside the asset bundle folder : {set.CustomID}");
                    return ReturnTypes.Failed;
                }
            }

            if (!Directory.Exists(downloadDir))
                Directory.CreateDirectory(downloadDir);

            CancellationTokenSource cancellationSource = new CancellationTokenSource();
            // Registered before any await, so concurrent callers see the download as in progress
            // and wait on it instead of starting their own.
            m_DownloadingEnvironments.Add(set, new DownloadHelpers() { NumOfRequesters = 1, CancellationTokenSource = cancellationSource });

            // The two files split the range. The config maps 0-100 onto 0-50, and the asset bundle
            // maps onto 50-100, or onto 0-50 when the config was already on disk.
            int maxProgressPerEnv = 50;

            // Check if we already have the sphere config file (ex : Lobby.json) and download it if we don't
            int maxProgressPrevIteration = 0;
            string fullPath = Path.Combine(downloadDir, set.Config);
            if (!File.Exists(fullPath))
            {

                // A custom environment's Config holds its local path, so only the file name is
                // taken for the URL
                string downloadURL = set.BaseUrl + Path.GetFileName(set.Config);
                ReturnTypes result = await DownloadFile(downloadURL, set.Config, fullPath, cancellationSource, (progress) =>
                {
                    progressHandler(maxProgressPrevIteration + (progress / 2));   //It gets 50 out of 100
                });

                if (result != ReturnTypes.Success)
                {
                    cancellationSource.Dispose();
                    m_DownloadingEnvironments.Remove(set);

                    return result;
                }

                maxProgressPrevIteration = maxProgressPerEnv;
            }

            // Check the process wasn't cancelled between tasks
            if (m_CancelProcesses)
                return ReturnTypes.Cancelled;

            // Check if we already have the asset bundle (ex : Lobby.catalog) and download it if we don't
            string fileFullPath = Path.Combine(downloadDir, set.AssetBundle);
            if (!File.Exists(fileFullPath))
            {
                string downloadURL = set.BaseUrl + Path.GetFileName(set.AssetBundle);

                ReturnTypes result = await DownloadFile(downloadURL, set.AssetBundle, fileFullPath, cancellationSource, (progress) =>
                {
                    progressHandler(maxProgressPrevIteration + (progress / 2));   //It gets 50 out of 100
                });

                if (result != ReturnTypes.Success)
                {
                    cancellationSource.Dispose();
                    m_DownloadingEnvironments.Remove(set);

                    return result;
                }
            }

            cancellationSource.Dispose();
            m_DownloadingEnvironments.Remove(set);

            m_DownloadedEnvironments.Add(set);

            return ReturnTypes.Success;
        }

        /// <summary>
        /// Downloads an environment. 
        /// </summary>
        /// <param name="downloadURL">The absolute url of the file to download</param>
        /// <param name="filename">Filename to use for the saved downloaded file</param>
        /// <param name="progressHandler">Method to report the downloading progress</param>
        /// <returns>Result of downloading the environment </returns>
        private async Task<ReturnTypes> DownloadFile(string downloadURL, string filename, string fullPath, CancellationTokenSource cancellationSource, Action<int> progressHandler)
        {
            // Checked again on the final file path, because Config or AssetBundle values may
            // contain directory parts.
            if (!IsInsideFolder(fullPath, GetAssetBundlePath()))
            {
                m_Logger.Error($"{nameof(DownloadFile)} - Destination is outside the asset bundle folder : {filename}");
                return ReturnTypes.Failed;
            }

            // The file is written to the temp folder under its bare name and moved to its
            // destination only after the download completes, so a partial download never appears
            // there.
            string tempFilePath = System.IO.Path.GetTempPath() + ("/" + Path.GetFileName(filename));
            DeleteFile(tempFilePath);

            ReturnTypes returnType = ReturnTypes.Failed;
            try
            {
                CancellationToken cancellationToken = cancellationSource.Token;
                // Sets the allowed TLS versions process-wide on ServicePointManager before the
                // request.
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
                using (var client = new WebClient())
                {
                    // Cancelling the source aborts the WebClient; the WebException that follows,
                    // with status RequestCanceled, becomes Cancelled.
                    cancellationToken.Register(() =>
                    {
                        client.CancelAsync();
                    });

                    DownloadProgressChangedEventHandler progressChanged = delegate (object sender, DownloadProgressChangedEventArgs e)
                    {
                        progressHandler(e.ProgressPercentage);
                    };
                    client.DownloadProgressChanged += progressChanged;

                    await client.DownloadFileTaskAsync(downloadURL, tempFilePath);
                    client.DownloadProgressChanged -= progressChanged;
                }

                File.Move(tempFilePath, fullPath);
                returnType = ReturnTypes.Success;
            }
            catch (WebException ex)
            {
                m_Logger.Error($"{nameof(DownloadFile)} - Error dowloading file : {ex}");
                DeleteFile(tempFilePath);

                // Any other web failure leaves the result as Failed.
                if (ex.Status == WebExceptionStatus.RequestCanceled)
                    returnType = ReturnTypes.Cancelled;
            }
            finally
            {
                // Runs on every path; after a successful move the temp file no longer exists, so
                // the call does nothing.
                DeleteFile(tempFilePath);
            }

            return returnType;
        }

        private void DeleteFile(string filePath)
        {
            if (File.Exists(filePath))
                File.Delete(filePath);
        }

        #region Helper Functions
        private static bool IsInsideFolder(string path, string baseFolder)
        {
            try
            {
                // The base is normalised to end with one separator so that a sibling folder is not
                // counted as inside. For example, C:\Data\AssetBundlesX\a does not start with
                // C:\Data\AssetBundles\.
                string fullBase = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(fullBase, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                // A malformed path makes GetFullPath throw and is treated as outside.
                return false;
            }
        }

        private static string GetAssetBundlePath()
        {
            // The folder is created on demand, so every caller gets one that exists.
            string assetBundlePath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "Edify", "AssetBundles");
            if (!Directory.Exists(assetBundlePath))
                Directory.CreateDirectory(assetBundlePath);

            return assetBundlePath;
        }

        private AssetBundleCollection LoadEnvironmentDetails(string path)
        {
            if (!File.Exists(path))
                return null;

            string json = File.ReadAllText(path);
            string jsonString1 = "{\"AssetBundleSets\":";
            string jsonString2 = "}";
            // The custom file holds a bare JSON array, which is wrapped here in an object with an
            // AssetBundleSets property so that it deserialises as a collection.
            json = jsonString1 + json + jsonString2;

            try
            {
                return JsonConvert.DeserializeObject<AssetBundleCollection>(json);
            }
            catch (Exception ex)
            {
                m_Logger.Error($"{nameof(LoadEnvironmentDetails)} - Could not deserialize AssetBundle in {path} : {ex}");
                return null;
            }
        }

        private AssetBundleCollection MergeEnvironmentLists(AssetBundleCollection defaultEnvs, AssetBundleCollection customEnvs)
        {
            // Both lists could be null, or one of them could be
            if (defaultEnvs != null)
            {
                if (customEnvs != null)
                {
                    Dictionary<string, AssetBundleSet> dictionary = new Dictionary<string, AssetBundleSet>();
                    foreach (AssetBundleSet set in defaultEnvs.AssetBundleSets)
                    {
                        //Edify's default environment list has the format corrupted
                        if (set == null)
                        { 
                            m_Logger.Warning($"{nameof(MergeEnvironmentLists)} - Format error found in EdifyEnvironments.json");
                            continue;
                        }

                        // Entries are keyed by Config, so a custom set with the same Config value
                        // replaces the default set added here.
                        dictionary[set.Config] = set;
                    }

                    foreach (AssetBundleSet set in customEnvs.AssetBundleSets)
                    {
                        //Custom environments list has the format corrupted
                        if (set == null)
                        {
                            m_Logger.Warning($"{nameof(MergeEnvironmentLists)} - Format error found in EdifyCustomEnvironments.json");
                            continue;
                        }

                        dictionary[set.Config] = set;
                    }

                    return new AssetBundleCollection() { AssetBundleSets = new List<AssetBundleSet>(dictionary.Values).ToArray() };
                }
                else
                {
                    return defaultEnvs;
                }
            }
            else
            {
                return customEnvs;
            }
        }

        /// <summary>
        /// Bookkeeping for one download: how many lesson requests share it, and the source used to
        /// cancel it.
        /// </summary>
        public struct DownloadHelpers
        {
            public int NumOfRequesters { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; set; }
        }

        /// <summary>
        /// Result shared by the download, wait and cancel paths.
        /// </summary>
        public enum ReturnTypes
        {
            Success,
            Failed,
            Cancelled
        }
        #endregion
    }
}
