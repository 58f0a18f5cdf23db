using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System.Net;

namespace Edify.Localisation
{
    /// <summary>
    /// Holds translations keyed by their full key and loads them from local JSON files or downloads
    /// them first.
    /// </summary>
    public class LocalisationController
    {

		#region Variables

		public Action<bool> DownloadCompleted;
		public Action<int> DownloadProgress;

		private readonly WebClient m_Client = new WebClient();

        /// <summary>
        /// Key prefix before the first underscore acts as a group name for filtering and removal.
        /// </summary>
        private Dictionary<string, LocalisationData> m_LocalisationContainer = new Dictionary<string, LocalisationData>();
        private string m_CloudLocation = "https://cdn.storage.example/localisation";

		#endregion

		#region Constructors

		public LocalisationController() { }

		internal LocalisationController(WebClient client) { m_Client = client; }

		#endregion

		#region Localisations

		/// <summary>
		/// Number of Keys In Controller
		/// </summary>
		/// <returns>The number of Translations</returns>
		public int ReturnTranslationCount() { return m_LocalisationContainer.Count(); }

		/// <summary>
		/// Returns the document download location based on the users device.
		/// </summary>
		/// <returns>The download location.</returns>
		public string DownloadLocation
        {
            get
            {
                // Any non-Windows platform gets the macOS-style Application Support path.
                if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                    return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Application Support", "Northwind Studio Ltd", "Localisation");

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "AppData", "LocalLow", "Northwind Studio Ltd", "Localisation");
            }
        }

		/// <summary>
		/// Returns the cloud bucket URL
		/// </summary>
		/// <value>The cloud location.</value>
		public string CloudLocation
        {
            get { return m_CloudLocation; }
            set { m_CloudLocation = value; }
        }
		
        /// <summary>
        /// Returns a shallow copy: the dictionary is new but the LocalisationData objects are
        /// shared and can be edited.
        /// </summary>
        public Dictionary<string, LocalisationData> LocalisationContainer() { return new Dictionary<string, LocalisationData>(m_LocalisationContainer); }

        /// <summary>
        /// Resets the localisation container
        /// </summary>
        /// <param name="newFileName">New file name.</param>
        public void ResetDictionary(string newFileName = "", bool defaultLocation = true)
        {
            m_LocalisationContainer.Clear();
            // An empty name only clears; a null name throws on Length.
            if (newFileName.Length <= 0) { return; }
            if (defaultLocation)
            {
                newFileName = Path.Combine(DownloadLocation, newFileName);
            }
            DeserialiseJsonFile(newFileName);
        }

        /// <summary>
        /// Actions to remove unwanted keys from the Dictionary
        /// </summary>
        /// <param name="keys">string list of keys wanted</param>
        public void FilterDictionary(List<string> keys)
        {
            // ToList snapshots the entries so removing during iteration does not break the
            // enumerator.
            foreach (KeyValuePair<string, LocalisationData> item in m_LocalisationContainer.ToList())
            {
                // Only the text before the first underscore is compared; "menu_title" keeps if
                // "menu" is wanted, and a key without underscore is compared whole.
                string subsetKey = item.Key.Split('_')[0];
                if (!keys.Contains(subsetKey)) { m_LocalisationContainer.Remove(item.Key); }
            }
        }

        /// <summary>
        /// Remove all locations based on remove keys. Will delete all lines that are a subset of the key fed in.
        /// </summary>
        /// <param name="key">Key to remove.</param>
        public void RemoveKeyFromDictionary(string key)
        {
            // Matches by substring of the prefix, so key "men" also removes "menu_title" and
            // "omen_x".
            foreach (KeyValuePair<string, LocalisationData> item in m_LocalisationContainer.Where(item => item.Key.Split('_')[0].Contains(key)).ToList())
            {
                m_LocalisationContainer.Remove(item.Key);
            }
        }

        /// <summary>
        /// Finds localisation key
        /// </summary>
        /// <returns>The localisation values.</returns>
        /// <param name="key">Key.</param>
        public LocalisationData ReturnLocalisationValues(string key)
        {
            if (m_LocalisationContainer == null) { ErrorHandler.ThrowError("ReturnLocalisationValues - Unable to Return Localisation Values"); }
            // Unknown keys return null rather than throwing.
            if (m_LocalisationContainer.ContainsKey(key)) { return m_LocalisationContainer[key]; }
            return null;
        }

		#endregion

		#region File Operations

		/// <summary>
		/// Deserialises the json file.
		/// </summary>
		/// <param name="jsonFileLocation">Json file location.</param>
		public void DeserialiseJsonFile(string jsonFileLocation)
        {

			try
			{
                // The throw here is caught below and rewrapped, so the message nests two prefixes.
                if (!File.Exists(jsonFileLocation)){ ErrorHandler.ThrowError("DeserialiseJsonFile - File Doesn't Exist at: " + jsonFileLocation); }
                DeserialiseJsonString(File.ReadAllText(jsonFileLocation));
			}
			catch(Exception e) { ErrorHandler.ThrowError(string.Format("{0} - Unable to Deserialise file: {1}", "DeserialiseJsonFile", e)); }
        }

        /// <summary>
        /// Deserialises the json string.
        /// </summary>
        /// <param name="jsonString">Json string.</param>
        public void DeserialiseJsonString(string jsonString)
        {
            try
            {
                // Clearing first means a failed parse leaves the dictionary empty or partly
                // filled, not with the old entries.
                ResetDictionary();
                List<LocalisationData> jsonDataList = JsonConvert.DeserializeObject<List<LocalisationData>>(jsonString);

                // An empty array or "null" JSON counts as invalid.
                if (jsonDataList == null || jsonDataList.Count <= 0) { ErrorHandler.ThrowError("DeserialiseJsonString - JSON String is Invalid"); }

                for (int i = 0; i < jsonDataList.Count; i++)
                {
                    // Duplicate keys abort the whole load at the first repeat; entries before it
                    // stay loaded.
                    if (m_LocalisationContainer.ContainsKey(jsonDataList[i].key)) { ErrorHandler.ThrowError("DeserialiseJsonString - JSON file has a duplicated Key " + jsonDataList[i].key); }
                    // A null key throws on ContainsKey above before this length check runs.
                    if (jsonDataList[i].key.Length <= 0) { ErrorHandler.ThrowError(string.Format("{0} - JSON file contents an invalid Key at entry: {1}", "DeserialiseJsonString", i)); }
                    m_LocalisationContainer.Add(jsonDataList[i].key, jsonDataList[i]);
                }
            }
            catch(Exception e) { ErrorHandler.ThrowError(string.Format("{0} - Unable to Deserialise file: {1}", "DeserialiseJsonString", e)); }
        }

        /// <summary>
        /// Calls the FetchFile class, Downloads the Webfile and Deserialises
        /// </summary>
        /// <param name="fileName">Name of the file in the cloud and in the download location.</param>
        public async Task DownloadAndDeserialise(string fileName)
        {
            var downloadLocalisation = new DownloadLocalisationFile(m_Client);
            string downloadLocation = Path.Combine(DownloadLocation, fileName);
            // Path.Combine with a URL base joins with the platform separator, which is "/" outside
            // Windows.
            string cloudFileLocation = Path.Combine(m_CloudLocation, fileName);
            
            // Controller relays the downloader's events through its own DownloadCompleted and
            // DownloadProgress.
            downloadLocalisation.DownloadsCompleted += DownloadCompletion;
            downloadLocalisation.DownloadsPercentage += DownloadProgression;
            await downloadLocalisation.FetchFile(cloudFileLocation, downloadLocation);
            downloadLocalisation.DownloadsCompleted -= DownloadCompletion;
            downloadLocalisation.DownloadsPercentage -= DownloadProgression;

            // Loads the file even when no download was needed because the cached copy was current.
            DeserialiseJsonFile(downloadLocation);
        }

        /// <summary>
        /// Calls the FetchFile class, Downloads the Webfile and Deserialises
        /// </summary>
        /// <param name="jsonURL">Downloaded page URL.</param>
        /// <param name="downloadLocation">Where to store locally.</param>
        public async Task DownloadAndDeserialise(string jsonURL, string downloadLocation)
        {
            // Unlike the file-name overload, this one requires the folder to exist already.
            if(!Directory.Exists(Path.GetDirectoryName(downloadLocation)))
            {
                ErrorHandler.ThrowError("DownloadAndDeserialise - Download folder doesn't exist");
            }            

            try
            {
                var downloadLocalisation = new DownloadLocalisationFile(m_Client);
                
                downloadLocalisation.DownloadsCompleted += DownloadCompletion;
                downloadLocalisation.DownloadsPercentage += DownloadProgression;
                await downloadLocalisation.FetchFile(jsonURL, downloadLocation);
                downloadLocalisation.DownloadsCompleted -= DownloadCompletion;
                downloadLocalisation.DownloadsPercentage -= DownloadProgression;
            }

            catch (Exception e) { ErrorHandler.ThrowError(string.Format("{0} - Unable to Download file: {1}", "DownloadAndDeserialise", e)); }

            DeserialiseJsonFile(downloadLocation);
        }

        #endregion

        #region Deletion

        /// <summary>
        /// Deletes a file at the location
        /// </summary>
        /// <param name="fileName">File to Delete</param>
        public void DeleteFile(string fileName)
        {
            var filePath = Path.Combine(DownloadLocation, fileName);
            try
            {
                if (!File.Exists(filePath)) { ErrorHandler.ThrowError("DeleteFile - File Doesn't Exist at: " + filePath); }
                File.Delete(filePath);
            }
            catch(Exception e) { ErrorHandler.ThrowError(string.Format("{0} - Unable to delete file: {1}", "DeleteFile", e)); }
        }

        #endregion

		#region Event Handlers

        private void DownloadCompletion(bool isSuccessful) { DownloadCompleted?.Invoke(isSuccessful); }

        private void DownloadProgression(int progress) { DownloadProgress?.Invoke(progress); }

		#endregion
	}
}
