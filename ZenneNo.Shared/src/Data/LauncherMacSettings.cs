/*
 * Keeps the launcher's sign-in state in a property list file under the user's Library/Preferences
 * folder. The file is parsed once, on first use, into a cached dictionary; every read and change
 * goes through that copy, and each change is written back by saving the whole dictionary as a
 * binary plist. Only the access token and a stay-signed-in flag are kept. The application list is
 * a fixed, single entry rather than anything read from disk.
 */
using Microsoft.Win32;
using ZenneNo.Shared.Versions;
using System;
using System.Collections.Generic;
using System.IO;
using ZenneNo.Shared.Data;
using Claunia.PropertyList;

namespace ZenneNo.Shared.Data
{
    public partial class LauncherMacSettings : ILauncherSettings
    {
        private const string UserToken = "UserToken";
        private const string StaySignedIn = "StaySignedIn";
        /// <summary>
        /// Lazily filled by GetSettingsPlist and then reused, so edits made to the file by other
        /// processes after the first load are not seen.
        /// </summary>
        private NSDictionary m_settingsPlist;
        private string SettingsPlistPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Library", "Preferences", "edify-launcher.plist");

        private NSDictionary GetSettingsPlist()
        {
            if (m_settingsPlist == null)
            {
                // A missing file gives an empty dictionary; the file is first created when
                // SaveSettingsPlist runs.
                m_settingsPlist = File.Exists(SettingsPlistPath) ? (NSDictionary)PropertyListParser.Parse(new FileInfo(SettingsPlistPath)) : new NSDictionary();
            }
            return m_settingsPlist;
        }

        /// <summary>
        /// Slightly ineffecient but getting xml saved as human readable in lib isn't working ( expected this to default to binary anyhow )
        /// </summary>
        private void SaveSettingsPlist()
        {
            PropertyListParser.SaveAsBinary(GetSettingsPlist(), new FileInfo(SettingsPlistPath));
        }

        public void ClearSigninData()
        {
            // Both keys are taken from the cached dictionary before a single save; removing a key
            // that is absent does nothing.
            GetSettingsPlist().Remove(UserToken);
            GetSettingsPlist().Remove(StaySignedIn);
            SaveSettingsPlist();
        }

        public List<Application> GetApplications()
        {
            var applications = new List<Application>();

            // Hard-coded entry with a fixed ID, version and executable path inside the
            // Applications folder; nothing checks that the app is actually installed.
            var lessonCreator = new Application()
            {
                Id = "fc408a9e-8a1d-49e7-b787-5239db9e7567",
                AppDisplayName = "Lesson Creator",
                Description = "Create your own edify lessons."
            };
            lessonCreator.ReleaseVersion = "0.4b";
            lessonCreator.ExecutablePath = "/Applications/LessonCreator.app/Contents/MacOS/LessonCreator";
            lessonCreator.SortPriority = 0;

            applications.Add(lessonCreator);


            return applications;
        }

        public bool AccessTokenExists()
        {
            return GetSettingsPlist().ContainsKey(UserToken);
        }

        public string GetUserToken()
        {
            // Null when no sign-in data is stored, as the Windows registry read gives.
            return AccessTokenExists() ? ((NSString)GetSettingsPlist()[UserToken]).Content : null;
        }

        public string GetUserRefreshToken()
        {
            return string.Empty;
        }

        public bool StoreSigninData(string user, string licence, string Jwt, string refreshJwt, string jwtExpiry)
        {
            // Remove existing
            GetSettingsPlist().Remove(UserToken);
            // Store new
            GetSettingsPlist().Add(UserToken, Jwt);
            // "Stay signed in" isn't settable so default to true
            GetSettingsPlist().Remove(StaySignedIn);
            // The Remove calls before each Add matter because adding a key the dictionary already
            // holds throws. The flag is stored as the integer 1.
            GetSettingsPlist().Add(StaySignedIn, 1L); 
            // Save to final location
            SaveSettingsPlist();

            // Only the token is written; user, licence, refresh token and expiry are ignored, and
            // the result is true unless saving throws.
            return true;
        }

        public bool IsOfflineInstallation()
        {
            throw new NotImplementedException();
        }
        
        public string GetAccessTokenExpiry()
        {
            throw new NotImplementedException();
        }

        public string GetUser()
        {
            throw new NotImplementedException();
        }
        public string GetUserLicence()
        {
            throw new NotImplementedException();
        }

       
        public bool SignedInBefore()
        {
            throw new NotImplementedException();
        }

        public RegistryKey CreateSubKey(string path)
        {
            throw new NotImplementedException();
        }

        public RegistryKey GetSubKey(string path)
        {
            throw new NotImplementedException();
        }
    }
}
