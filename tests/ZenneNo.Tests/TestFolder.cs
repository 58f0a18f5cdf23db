using System;
using System.IO;
using System.Runtime.CompilerServices;

namespace ZenneNo.Tests
{
    /// <summary>
    /// One temporary folder for the whole test run. HOME points at it, so the plist and the
    /// localisation download folder land there and never in the real home folder.
    /// </summary>
    internal static class TestFolder
    {
        public static readonly string Root = CreateRoot();

        /// <summary>
        /// Runs when the test assembly loads, before any test reads HOME.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialise() => _ = Root;

        private static string CreateRoot()
        {
            string root = Path.Combine(Path.GetTempPath(), "zenneno-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(root, "Library", "Preferences"));
            Environment.SetEnvironmentVariable("HOME", root);
            return root;
        }

        /// <summary>
        /// A new empty folder under the run's root.
        /// </summary>
        public static string NewFolder()
        {
            string folder = Path.Combine(Root, Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
