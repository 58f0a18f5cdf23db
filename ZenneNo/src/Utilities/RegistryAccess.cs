/*
 * Persists application entries as per-user registry keys under a fixed root, one subkey per
 * application Id, and reads them back. StoreApplication writes the name, the newest version
 * string, the description, the content type and the sort order. GetApplications enumerates the
 * subkeys and rebuilds Application objects, each carrying exactly one ApplicationVersion. Both
 * methods open keys with CreateSubKey, so a missing key is created rather than reported.
 */
using System.Collections.Generic;
using Microsoft.Win32;
using ZenneNo.Versions;

#pragma warning disable 1591

namespace ZenneNo.Utilities
{
    public class RegistryAccess
    {
        /// <summary>
        /// Resolved under HKEY_CURRENT_USER in both methods; each application lives in a subkey
        /// named by its Id.
        /// </summary>
        private const string appRoot = "SOFTWARE\\ExampleVendor\\ExampleProduct\\Applications";

        private const string applicationName = "Name";
        private const string applicationVersion = "Version";
        private const string applicationDescription = "Description";
        private const string applicationExecutable = "Executable";
        private const string applicationContentType = "ContentType";
        private const string applicationSortOrder = "SortOrder";

        private static RegistryKey LocalMachine
        {
            get { return Registry.LocalMachine; }
        }


        /// <summary>
        /// Opens or creates the Id subkey and overwrites its values; returns false only when
        /// CreateSubKey yields null.
        /// </summary>
        public static bool StoreApplication(Application application)
        {
            RegistryKey appRegistry =
                Registry.CurrentUser.CreateSubKey(appRoot + "\\" + application.Id);
            if (appRegistry != null)
            {
                appRegistry.SetValue(applicationName, application.ApplicationName);
                // Only the last array entry is written, e.g. versions [1.0, 1.2] store "1.2"; an
                // empty Versions array throws IndexOutOfRangeException.
                appRegistry.SetValue(applicationVersion, application.Versions[application.Versions.Length - 1].VersionInfo);
                appRegistry.SetValue(applicationDescription, application.Description);
                appRegistry.SetValue(applicationContentType, application.ContentType);
                // An int is stored as a DWORD value, which is why GetApplications can cast it
                // straight back to int.
                appRegistry.SetValue(applicationSortOrder, application.SortPriority);
                appRegistry.Close();

                return true;
            }
            // true if we stored it, false if not

            return false;
        }

        /// <summary>
        /// Returns an empty list when the root has no subkeys, and null if the root cannot be
        /// opened or any read or cast throws.
        /// </summary>
        public static List<Application> GetApplications()
        {
            // Opens application root
            RegistryKey appRegKey = Registry.CurrentUser.CreateSubKey(appRoot);

            // Verifies that we actually retrieved the application root
            if (appRegKey is null)
            {
                return null;
            }
            try
            {
                var applicationList = new List<Application>();
                // Iterates over all UUIDs as keys for each application
                foreach (var appUUIDKey in appRegKey.GetSubKeyNames())
                {
                    var applicationRoot =
                        Registry.CurrentUser.CreateSubKey(appRoot + "\\" + appUUIDKey);

                    Application newApplication = new Application()
                    {
                        Id = appUUIDKey,
                        ApplicationName = (string)applicationRoot.GetValue(applicationName),
                        Description = (string)applicationRoot.GetValue(applicationDescription),
                        ContentType = (string)applicationRoot.GetValue(applicationContentType)
                    };

                    // Versions always holds a single entry built from the stored values, so
                    // earlier versions are not recovered.
                    newApplication.Versions = new ApplicationVersion[1];
                    newApplication.Versions[0] = new ApplicationVersion
                    {
                        VersionInfo = (string)applicationRoot.GetValue(applicationVersion),
                        ExecutableName = (string)applicationRoot.GetValue(applicationExecutable)
                    };

                    // The sort order may be missing from the registry.
                    // In that case the application keeps the default SortPriority.
                    if (applicationRoot.GetValue(applicationSortOrder) != null)
                    {
                        newApplication.SortPriority = (int)applicationRoot.GetValue(applicationSortOrder);
                    }
                    applicationRoot.Close();
                    
                    applicationList.Add(newApplication);
                }

                return applicationList;
            }
            catch
            {
                // ignored
            }
            finally
            {
                // Runs on both the success and exception paths, so the root key is closed before
                // either return.
                appRegKey.Close();
            }

            return null;
        }

    }
}
