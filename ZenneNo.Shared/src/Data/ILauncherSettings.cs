/*
 * Contract for per-platform storage of launcher data: the installed application list, the sign-in
 * values (user, licence, access and refresh tokens, expiry) and registry key access. The static
 * LauncherSettings picks one implementation by operating system and forwards calls to it.
 */
using Microsoft.Win32;
using ZenneNo.Shared.Versions;
using System.Collections.Generic;

namespace ZenneNo.Shared.Data
{
    public interface ILauncherSettings
    {
        List<Application> GetApplications();

        /// <summary>
        /// Stores the user data locally.
        /// </summary>
        bool StoreSigninData(string user, string licence, string jwt, string refreshJwt, string jwtExpiry);

        void ClearSigninData();

        string GetUserToken();
        string GetUserRefreshToken();

        bool SignedInBefore();

        string GetAccessTokenExpiry();
        bool IsOfflineInstallation();

        string GetUser();
        string GetUserLicence();

        RegistryKey CreateSubKey(string path);

        RegistryKey GetSubKey(string path);
    }
}
