/*
 * Windows registry storage for the launcher. The application list is read from per-application
 * subkeys under a root in HKEY_LOCAL_MACHINE, while the sign-in values sit in the current user's
 * hive under a Launcher subkey, so each Windows user has their own sign-in. Every method opens its
 * key, reads or writes, and closes it again, so nothing is cached and each call sees the registry
 * as it is now.
 */
using Microsoft.Win32;
using ZenneNo.Shared.Versions;
using System;
using System.Collections.Generic;
using System.Linq;
using ZenneNo.Shared.Data;

namespace ZenneNo.Shared.Data
{
    public class LauncherWindowsSettings : ILauncherSettings
    {
        /// <summary>
        /// Read from HKEY_LOCAL_MACHINE: each subkey below it is one application, and the root key
        /// itself holds the OfflineInstall value.
        /// </summary>
        private const string AppRoot = @"SOFTWARE\Sublime\Edify\Applications";
        /// <summary>
        /// Lives in HKEY_CURRENT_USER, a different hive from the one AppRoot is read from, so the
        /// sign-in values written here never show up as application data.
        /// </summary>
        private const string AppRootLauncher = @"SOFTWARE\Sublime\Edify\Applications\Launcher";
        private const string ApplicationName = "Name";
        private const string ApplicationVersion = "Version";
        private const string ApplicationExecutable = "Executable";
        private const string ApplicationContentType = "ContentType";
        private const string ApplicationDescription = "Description";
        private const string ApplicationSortOrder = "SortOrder";
        private const string ApplicationOfflineInstall = "OfflineInstall";
        
        /// <summary>
        /// Value names for the five sign-in strings; SignedInBefore checks all five, so adding one
        /// here means updating StoreSigninData, ClearSigninData and SignedInBefore together.
        /// </summary>
        private const string UserAccessTokenKey = "UserAccessToken";
        private const string UserRefreshTokenKey = "UserRefreshToken";
        private const string UserAccessTokenExpiryKey = "UserAccessTokenExpiry";
        private const string UserKey = "User";
        private const string UserLicenceKey = "UserLicence";

        /// <summary>
        /// Fetches data from the Applications regkey, the only thing the Launcher cares about is the Path.
        /// </summary>
        public List<Application> GetApplications()
        {
            // Opened read-only; a missing root key means no applications were registered and gives
            // an empty list.
            var appRegData = Registry.LocalMachine.OpenSubKey(AppRoot);

            if (appRegData != null)
            {
                try
                {
                    var apps = new List<Application>();

                    // Subkey names become application IDs; values absent from a subkey come back
                    // null and are stored as null.
                    foreach (string regApp in appRegData.GetSubKeyNames())
                    {
                        var appKey = $"{AppRoot}\\{regApp}";
                        var appInstance = Registry.LocalMachine.OpenSubKey(appKey);
                        var app = new Application()
                        {
                            Id = regApp,
                            AppDisplayName = (string)appInstance.GetValue(ApplicationName),
                            Description = (string)appInstance.GetValue(ApplicationDescription)
                        };
                        app.ReleaseVersion = (string)appInstance.GetValue(ApplicationVersion);
                        app.ExecutablePath = (string)appInstance.GetValue(ApplicationExecutable);

                        // Without a SortOrder value, or with one that isn't a DWORD, the app keeps
                        // SortPriority 0.
                        if (appInstance.GetValue(ApplicationSortOrder) is int sortOrder)
                        {
                            app.SortPriority = sortOrder;
                        }
                        appInstance.Close();

                        apps.Add(app);
                    }

                    return apps;
                }
                catch
                {
                    // Any failure while reading, such as a subkey removed after the names were
                    // listed or a value that is not a string, discards the whole list rather than
                    // returning a partial one.
                    return new List<Application>(); // empty, failed 
                }
                finally
                {
                    // Runs after the return value is chosen on both paths, so the root key is
                    // closed whether the loop finished or threw.
                    appRegData.Close();
                }
            }
            else
            {
                return new List<Application>(); // empty, failed
            }
        }

        /// <summary>
        /// Sets the current user data so can be retrieved later
        /// </summary>
        public bool StoreSigninData(string platformUser, string licence, string Jwt, string refreshJwt, string jwtExpiry)
        {
            // CreateSubKey opens the key writable and creates it first if it does not exist yet.
            RegistryKey appRegData = CreateSubKey(AppRootLauncher);
            try
            {
                if (appRegData != null)
                {
                    // Each value is written as a registry string. A null argument makes SetValue
                    // throw, which returns false but keeps the values already written above it;
                    // with a null refresh token, for instance, the first four are stored.
                    appRegData.SetValue(UserKey, platformUser);
                    appRegData.SetValue(UserLicenceKey, licence);
                    appRegData.SetValue(UserAccessTokenKey, Jwt);
                    appRegData.SetValue(UserAccessTokenExpiryKey, jwtExpiry);
                    appRegData.SetValue(UserRefreshTokenKey, refreshJwt);
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
            finally
            {
                appRegData?.Close();
            }
        }

        public void ClearSigninData()
        {
            // Also creates the key when absent, so clearing before any sign-in leaves an empty
            // Launcher key behind.
            RegistryKey appRegData = CreateSubKey(AppRootLauncher);
            try
            {
                // Remove existing
                if (appRegData != null)
                {
                    // A missing value is skipped, so the rest are still removed.
                    appRegData.DeleteValue(UserAccessTokenKey, false);
                    appRegData.DeleteValue(UserAccessTokenExpiryKey, false);
                    appRegData.DeleteValue(UserKey, false);
                    appRegData.DeleteValue(UserLicenceKey, false);
                    appRegData.DeleteValue(UserRefreshTokenKey, false);
                }
            }
            catch
            {
                // Do nothing just won't delete data 
            }
            finally
            {
                appRegData?.Close();
            }
        }

        public string GetUserToken()
        {
            return GetLauncherValue(UserAccessTokenKey);
     
        }

        public string GetUserRefreshToken()
        {
            return GetLauncherValue(UserRefreshTokenKey);
          
        }

        public string GetAccessTokenExpiry()
        {
            return GetLauncherValue(UserAccessTokenExpiryKey);
        }

        public string GetUser()
        {
            return GetLauncherValue(UserKey);
        }
        public string GetUserLicence()
        {
            return GetLauncherValue(UserLicenceKey);
        }

        public bool SignedInBefore()
        {
            // Only checks that each of the five values exists, not its content or whether the
            // token has expired.
            RegistryKey appRegData = CreateSubKey(AppRootLauncher);

            var user = appRegData.GetValue(UserKey);
            var licence = appRegData.GetValue(UserLicenceKey);
            var accessToken = appRegData.GetValue(UserAccessTokenKey);
            var accessTokenExpiry = appRegData.GetValue(UserAccessTokenExpiryKey);
            var refreshToken = appRegData.GetValue(UserRefreshTokenKey);
            appRegData.Close();
            // Example: after a store whose refresh token was null, four values exist and this
            // returns false; after ClearSigninData none exist and it returns false as well.
            return user != null && licence != null && accessToken != null && accessTokenExpiry != null && refreshToken != null;
        }

        public bool IsOfflineInstallation()
        {
            var appRegData = GetSubKey(AppRoot);

            if (appRegData != null)
            {
                var installationType = appRegData.GetValue(ApplicationOfflineInstall);
                appRegData.Close();
                // True only for a DWORD equal to 1; a missing root key, a missing value or a value
                // of 0 gives false.
                if (installationType != null && (int)installationType == 1)
                {
                    return true;

                }
            }

            return false;
        }

        /// <summary>
        /// One value of the sign-in data, read through a key that is closed again.
        /// </summary>
        private string GetLauncherValue(string name)
        {
            using (RegistryKey appRegData = CreateSubKey(AppRootLauncher))
            {
                // Null when the value is absent, for example after ClearSigninData; reading also
                // creates the Launcher key if it is missing, and the using block closes it.
                return (string)appRegData.GetValue(name);
            }
        }

        public RegistryKey CreateSubKey(string path)
        {
            return Registry.CurrentUser.CreateSubKey(path);
        }

        public RegistryKey GetSubKey(string path)
        {
            // Local-machine hive, read-only, and null when the path does not exist, which
            // IsOfflineInstallation checks for.
            return Registry.LocalMachine.OpenSubKey(path);
        }
    }
}
