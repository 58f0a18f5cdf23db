/*
 * Keeps local copies of remote images and returns them as BitmapImage objects, or null when
 * offline or on failure. SetupImage checks for the file on disk, compares its MD5 with the
 * Content-MD5 header from a HEAD request, and either loads the local file or calls DownloadImage,
 * which replaces the file and loads it. Errors along this path are logged and turned into null
 * results. Separately, LoadBitmap builds pack URIs into an assembly's resources, and
 * ResourceExists searches the keys of the assembly's compiled WPF resource set.
 */
using ZenneNo.Logger;
using ZenneNo.Shared;
using Serilog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;

namespace ZenneNo
{
    public class ImageHelper
    {
        private static ILogger m_Logger = LauncherLoggerFactory.GetLogger<ImageHelper>();

        /// <summary>
        /// Creates in-memory image and local download if needed
        /// </summary>
        /// <param name="url"> Url path to the remote image</param>
        /// <param name="localPath"> Local path used for for download and in-memory image </param>
        /// <returns>Null if connection problems or no image is set</returns>
        public static async Task<BitmapImage> SetupImage(string url, string localPath)
        {
            try
            {
                // Offline means null straight away, even when a cached copy is already on disk.
                if (!UrlHelper.IsConnectedToInternet())
                {
                    return null;
                }

                // Image Exists in Disk
                if (File.Exists(localPath))
                {
                    // Check if in Disk Image Is the newest
                    string localMD5 = GetLocalMD5(localPath);
                    // If the server sends no Content-MD5 header, or the HEAD request fails, this
                    // is null and differs from any successfully computed local hash, so the image
                    // is downloaded again.
                    string remoteMD5 = GetRemoteMD5(url);

                    // New Image
                    if (localMD5 != remoteMD5)
                    {
                        return await DownloadImage(url, localPath);
                    }

                    // Newest Image in Disk
                    else
                    {
                        return new BitmapImage(new Uri(localPath));
                    }
                }

                // Download Not Yet In Disk
                else
                {
                    return await DownloadImage(url, localPath);
                }
            }
            catch(Exception e)
            {
                m_Logger.Error($"{nameof(SetupImage)} - Error setting up image {url} : {e}");
                return null;
            }
        }

        public static BitmapImage LoadBitmap(string filename, Assembly assembly = null)
        {
            if (assembly == null)
            {
                // GetCallingAssembly is the assembly of the method that called LoadBitmap, so
                // images resolve against the caller's resources by default.
                assembly = Assembly.GetCallingAssembly();
            }

            // Only one leading slash is dropped; an empty filename throws IndexOutOfRangeException
            // at this index.
            if (filename[0] == '/')
            {
                filename = filename.Substring(1);
            }

            string assemblyname = assembly.GetName().Name;
            return new BitmapImage(new Uri("pack://application:,,,/" + assemblyname + ";component/" + filename, UriKind.Absolute));
        }

        public static bool ResourceExists(string resourcePath)
        {
            var assembly = Assembly.GetExecutingAssembly();

            var paths = GetResourcePaths(assembly);

            // The path is lowercased and then compared by exact string equality, so a match needs
            // the resource key in lowercase form.
            resourcePath = resourcePath.ToLower();

            return paths.Contains(resourcePath);
        }

        #region Private

        private static bool ImageExistInRemote(string url)
        {
            try
            {
                WebRequest request = WebRequest.Create(url);
                request.Method = "Head";

                using (request.GetResponse())
                {
                    return true;
                }
            }
            catch (WebException e)
            {
                m_Logger.Error($"{nameof(ImageExistInRemote)} -  Image doesn't exist remotely {url} : {e}");
                return false;
            }
        }

        private static string GetRemoteMD5(string url)
        {
            try
            {
                var request = WebRequest.Create(url);
                request.Method = "Head";

                using (var response = request.GetResponse())
                {
                    return response.Headers.Get("Content-MD5");
                }
            }
            catch (WebException e)
            {
                m_Logger.Error($"{nameof(GetRemoteMD5)} - Error getting remote md5 : {e}");
                return null;
            }
        }

        private static string GetLocalMD5(string filename)
        {
            try
            {
                using (var md5 = MD5.Create())
                {
                    using (var stream = File.OpenRead(filename))
                    {
                        // Base64 of the raw 16-byte hash, the same encoding the Content-MD5 header
                        // uses, so the two compare directly as strings.
                        string md5Base64 = Convert.ToBase64String(md5.ComputeHash(stream));
                        stream.Close();
                        md5.Dispose();
                        return md5Base64;
                    }
                }
            }
            catch(Exception e)
            {
                m_Logger.Error($"{nameof(GetLocalMD5)} - Error getting local md5 : {e}");
                return null;
            }         
        }

        private static async Task<BitmapImage> DownloadImage(string url, string localPath)
        {
            try
            {
                // The old file is removed before downloading so a failed download cannot leave the
                // stale copy in place; the catch deletes any partial file too.
                DeleteImage(localPath);

                using (WebClient client = new WebClient())
                {
                    await client.DownloadFileTaskAsync(url, localPath);
                    return new BitmapImage(new Uri(localPath));
                }
            }
            catch (WebException e)
            {
                // A 404 is dropped silently, and a failure with no response, such as a lost
                // connection, is not logged either; other HTTP errors are logged.
                if(e.Response != null && ((HttpWebResponse)e.Response).StatusCode != HttpStatusCode.NotFound)
                {
                    m_Logger.Error($"{nameof(DownloadImage)} - Error downloading image '{url}' : {e}");
                }
                DeleteImage(localPath);
                return null;
            }
        }

        private static void DeleteImage(string path)
        {
            if (File.Exists(path))
            {
                File.Delete(path);
            }
        }

        private static BitmapImage ToImage(byte[] array)
        {
            using (var ms = new MemoryStream(array))
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad decodes the whole stream during EndInit, which is what lets the
                // MemoryStream be disposed right after.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.StreamSource = ms;
                image.EndInit();
                return image;
            }
        }

        private static IEnumerable<object> GetResourcePaths(Assembly assembly)
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // WPF compiles XAML and resource files into a resource named <assembly>.g, which this
            // manager reads.
            var resname = assembly.GetName().Name + ".g";
            var rm = new ResourceManager(resname, assembly);

            try
            {
                // createIfNotExists and tryParents are both true, so a missing culture-specific
                // set falls back to the neutral resources.
                var resrouceSet = rm.GetResourceSet(culture, true, true);

                foreach (System.Collections.DictionaryEntry resource in resrouceSet)
                {
                    // As an iterator, nothing here runs until enumeration, and the finally block
                    // releases the manager when enumeration completes or the enumerator is
                    // disposed, as Contains does.
                    yield return resource.Key;
                }
            }
            finally { rm.ReleaseAllResources(); }
        }

        #endregion
    }
}
