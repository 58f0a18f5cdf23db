/*
 * Loads environment thumbnail images by display name and caches them in memory, so a later request
 * for the same name gets the same BitmapImage without loading it again. RequestThumbnail checks
 * the cache first and otherwise calls LoadThumbnail. LoadThumbnail turns the name into a PNG file
 * name, builds a remote URL and a path under the shared application-data folder, and passes both
 * to ImageHelper.SetupImage. A blank name or a null load result falls back to the default
 * thumbnail, which is cached the same way.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ZenneNo
{
    public class EnvironmentThumbnailData
    {
        /// <summary>
        /// Keyed by the display name as it was passed in, not by the sanitised file name, and
        /// shared by every request made on this instance.
        /// </summary>
        private Dictionary<string, BitmapImage> m_ThumbnailImages = new Dictionary<string, BitmapImage>();
        private const string m_EnvironmentThumbnailsBaseURL = "https://launcher-media.example/launchermedia/EnvironmentMedia/Thumbnails";
        private const string m_DefaultThumbnailName = "Lecture Theatre 1";

        /// <summary>
        /// Declared async void, so callers cannot await it and onSuccess is its only result. If
        /// both the named load and the default load return null, onSuccess is never called.
        /// </summary>
        public async void RequestThumbnail(string bundleDisplayName, Action<BitmapImage> onSuccess)
        {
            if (!string.IsNullOrWhiteSpace(bundleDisplayName))
            {
                var hasThumbnail = m_ThumbnailImages.TryGetValue(bundleDisplayName, out var thumbnail);

                if (hasThumbnail)
                {
                    onSuccess?.Invoke(thumbnail);
                    return;
                }
                else
                {
                    var bitmapImage = await LoadThumbnail(bundleDisplayName);

                    if(bitmapImage != null)
                    {
                        // Another request for the same name may have filled the cache during the
                        // await. Removing the entry first keeps Dictionary.Add from throwing on a
                        // duplicate key.
                        if (m_ThumbnailImages.ContainsKey(bundleDisplayName))
                        {
                            m_ThumbnailImages.Remove(bundleDisplayName);
                        }

                        m_ThumbnailImages.Add(bundleDisplayName, bitmapImage);
                        onSuccess?.Invoke(bitmapImage);
                        return;
                    }
                }
            }

            // Reached for a null or whitespace name, or when the named image loaded as null.
            var hasDefaultThumbnail = m_ThumbnailImages.TryGetValue(m_DefaultThumbnailName, out var defaultThumbnail);

            if (hasDefaultThumbnail)
            {
                onSuccess?.Invoke(defaultThumbnail);
            }
            else
            {
                var defaultBitmapImage = await LoadThumbnail(m_DefaultThumbnailName);

                if(defaultBitmapImage != null)
                {
                    if (m_ThumbnailImages.ContainsKey(m_DefaultThumbnailName))
                    {
                        m_ThumbnailImages.Remove(m_DefaultThumbnailName);
                    }

                    m_ThumbnailImages.Add(m_DefaultThumbnailName, defaultBitmapImage);
                    onSuccess?.Invoke(defaultBitmapImage);
                }
            }
        }

        public void RequestDefaultThumbnail(Action<BitmapImage> onSuccess)
        {
            // If the default image loads as null here, RequestThumbnail falls through to its
            // fallback branch and loads the same default name a second time.
            RequestThumbnail(m_DefaultThumbnailName, onSuccess);
        }

        private async Task<BitmapImage> LoadThumbnail(string bundleDisplayName)
        {
            var thumbnailFolderPath = GetThumbnailFolderPath();
            CreateDirectoryIfNonExistent(thumbnailFolderPath);

            // Spaces and slashes become underscores, for example "Lecture Theatre 1" becomes
            // "Lecture_Theatre_1.png". The same file name ends the remote URL and names the local
            // file.
            bundleDisplayName = bundleDisplayName.Replace(" ", "_").Replace("/", "_") + ".png";

            string fileURL = m_EnvironmentThumbnailsBaseURL + "/" + bundleDisplayName;

            var thumbnailFile = Path.Combine(thumbnailFolderPath, bundleDisplayName);

            return await ImageHelper.SetupImage(fileURL, thumbnailFile);
        }

        private void CreateDirectoryIfNonExistent(string folderPath)
        {
            if (!Directory.Exists(folderPath))
            {
                Directory.CreateDirectory(folderPath);
            }
        }

        private string GetThumbnailFolderPath()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Dorteto", "LauncherMedia", "Thumbnails");
        }
    }
}
