/*
 * Checks that the macOS launcher settings persist sign-in data to a property-list file under the
 * test folder, that a fresh instance reads it back as the launcher's next start would, and that
 * clearing it is seen by later instances.
 */
using System.IO;
using Claunia.PropertyList;
using ZenneNo.Shared.Data;
using Xunit;

namespace ZenneNo.Tests
{
    public class LauncherMacSettingsTests
    {
        private static string PlistPath => Path.Combine(TestFolder.Root, "Library", "Preferences", "edify-launcher.plist");

        [Fact]
        public void StoresSignInDataReadsTheTokenBackAndClearsIt()
        {
            Assert.True(new LauncherMacSettings().StoreSigninData("user", "licence", "jwt-token", "refresh", "expiry"));

            // A new instance reads the plist from disk, as the next start of the launcher does.
            var settings = new LauncherMacSettings();
            Assert.Equal("jwt-token", settings.GetUserToken());
            Assert.True(settings.AccessTokenExists());
            var plist = (NSDictionary)PropertyListParser.Parse(new FileInfo(PlistPath));
            // StaySignedIn is expected as the plist number 1, so it is read through NSNumber and
            // compared with ToLong.
            Assert.Equal(1L, ((NSNumber)plist["StaySignedIn"]).ToLong());

            settings.ClearSigninData();
            Assert.Null(new LauncherMacSettings().GetUserToken());
            Assert.False(new LauncherMacSettings().AccessTokenExists());
        }
    }
}
