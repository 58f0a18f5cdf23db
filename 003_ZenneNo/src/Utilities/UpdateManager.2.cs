using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace ZenneNo.Utilities
{
    public class UpdateManager
    {
        public static List<Lesson> UpdateLessons;

        public static async Task UpdateLesson(Lesson lesson)
        {
            lesson.IsUpdating = true;
            lesson.UpdateProgress = 0;

            WebClient client = new WebClient();
            client.DownloadProgressChanged += Client_DownloadProgressChanged;
            client.DownloadFileCompleted += Client_DownloadFileCompleted;

            dictionary.Add(client, lesson);

            
            var exeUrl = new Uri(lesson.AppData.Versions[lesson.AppData.Versions.Length - 1].DownloadUrl);

            string filePath = Path.Combine(Path.GetTempPath(), exeUrl.Segments.Last());

            await client.DownloadFileTaskAsync(exeUrl, filePath);
            

            
        }

        public static void CancelDownload(Lesson lesson)
        {
            var pair = dictionary.FirstOrDefault(v => v.Value == lesson);
            if (pair.Key != null)
            {
                pair.Key.CancelAsync();
            }
        }

        private static void Client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var lesson = dictionary[(WebClient)sender];

            if (!e.Cancelled && e.Error == null)
            {
                
                // Get the download URL
                var exeUrl = new Uri(lesson.AppData.Versions.Last().DownloadUrl);

                // Calculate the file path of the downloaded installer in the temp directory
                string filePath = Path.Combine(Path.GetTempPath(), exeUrl.Segments.Last());

                // Run the downloaded installer silently, or start the new launcher and shut down.
                try {
                    if (lesson.AppData.ContentType != "Launcher") {
                        Process process = Process.Start(filePath, "/S");
                        if (process != null)
                        {
                            process.WaitForExit();
                            lesson.IsUpdating = false;
                            lesson.IsInstalled = true;
                            lesson.HasUpdate = false;
                            lesson.UpdateProgress = 0;

                            Data.Instance.NumNewLessons++;

                            RegistryAccess.StoreApplication(lesson.AppData);
                            Data.Instance.RescanInstalled();
                        }
                    } else {
                        Process.Start(filePath);
                        Thread.Sleep(5000);
                        System.Windows.Application.Current.Shutdown();
                    }
                } catch {
                    lesson.IsUpdating = false;
                    lesson.UpdateProgress = 0;
                }

            }

            dictionary.Remove((WebClient)sender);

}

        private static void Client_DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Lesson lesson = dictionary[(WebClient)sender];
            if (lesson != null && lesson.UpdateProgress != e.ProgressPercentage)
            {
                lesson.UpdateProgress = e.ProgressPercentage;
            }
        }

        private static Dictionary<WebClient, Lesson> dictionary = new Dictionary<WebClient, Lesson>();

    }
}
