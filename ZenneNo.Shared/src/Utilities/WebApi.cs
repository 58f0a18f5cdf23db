using System;
using System.Collections.Generic;
using System.Net;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace ZenneNo.Shared.Utilities
{
    /// <summary>
    /// Reads the JSON files that the launcher's environment and home page data come from. Each
    /// read gives null when the file can't be fetched or read, so callers fall back to what they
    /// have.
    /// </summary>
    public static class WebApi
    {
        #region Variables

        /// <summary>
        /// The home page media list, which names the section files.
        /// </summary>
        public static string HomePageMediaURL { get; set; } = "https://cdn.storage.example/launcher/HomePageMedia.json";

        #endregion

        #region Requests

        /// <summary>
        /// The environments listed at url; the file holds the array of sets.
        /// </summary>
        public static AssetBundleCollection GetEnvironmentAssetBundleDetails(string url)
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return new AssetBundleCollection { AssetBundleSets = JsonConvert.DeserializeObject<AssetBundleSet[]>(client.DownloadString(url)) };
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static async Task<List<HomePageStorageData>> GetHomePageMedia()
        {
            return await GetJson<List<HomePageStorageData>>(HomePageMediaURL);
        }

        public static async Task<List<HomePageSectionData>> GetHomePageSectionData(string url)
        {
            return await GetJson<List<HomePageSectionData>>(url);
        }

        private static async Task<T> GetJson<T>(string url) where T : class
        {
            try
            {
                using (WebClient client = new WebClient())
                {
                    return JsonConvert.DeserializeObject<T>(await client.DownloadStringTaskAsync(url));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        #endregion
    }
}
