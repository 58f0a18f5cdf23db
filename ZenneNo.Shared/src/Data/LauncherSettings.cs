/*
 * Static entry point for launcher settings that hides which operating system is running. The type
 * initializer picks the Windows or macOS implementation once per process, and every public method
 * forwards to it unchanged, so results, nulls and exceptions come straight from that
 * implementation.
 */
using System;
using Microsoft.Win32;
using ZenneNo.Shared.Versions;
using System.Runtime.InteropServices;
using System.Collections.Generic;

namespace ZenneNo.Shared.Data
{
    public class LauncherSettings
    {
        /// <summary>
        /// Set only by the static constructor and never replaced, so all callers share one instance
        /// and any state it caches.
        /// </summary>
        private static ILauncherSettings m_launcherPlatformSettings;

        static LauncherSettings()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                m_launcherPlatformSettings = new LauncherWindowsSettings();
            }
            else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                m_launcherPlatformSettings = new LauncherMacSettings();
            }
            else
            {
                // Thrown inside the type initializer, so on other platforms the first use of any
                // member raises TypeInitializationException, and so does every later use.
                throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Overall initially we are only retrieving the top level Applications, they may be grouped with archived versions if adhering to our requirments.
        /// </summary>
        public static List<Application> GetApplications()
        {
            return m_launcherPlatformSettings.GetApplications();
        }

        /// <summary>
        /// Stores the user data locally.
        /// </summary>
        public static bool StoreSigninData(string user, string licence, string jwt, string refreshJwt, string jwtExpiry)
        {
            return m_launcherPlatformSettings.StoreSigninData(user, licence, jwt, refreshJwt, jwtExpiry);
        }

        public static void ClearSigninData()
        {
            m_launcherPlatformSettings.ClearSigninData();
        }

        public static string GetUserToken()
        {
            // On Windows this is the registry value or null; on macOS it is the plist token, or
            // null when none is stored.
            return m_launcherPlatformSettings.GetUserToken();
        }

        public static string GetUserRefreshToken()
        {
            return m_launcherPlatformSettings.GetUserRefreshToken();
        }

        public static bool SignedInBefore()
        {
            return m_launcherPlatformSettings.SignedInBefore();
        }

        public static bool IsOfflineInstallation()
        {
            return m_launcherPlatformSettings.IsOfflineInstallation();

        }

        public static string GetAccessTokenExpiry()
        {
            return m_launcherPlatformSettings.GetAccessTokenExpiry();
        }

        public static string GetUser()
        {
            return m_launcherPlatformSettings.GetUser();
        }
        public static string GetUserLicence()
        {
            return m_launcherPlatformSettings.GetUserLicence();
        }

    }
}
