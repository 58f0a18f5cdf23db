/*
 * Exercises LocalisationController on small JSON arrays of key, value and rtl entries written to
 * fresh folders, and on the English file shipped beside the test binaries. Loading fills an
 * in-memory dictionary that lookups, filtering, key removal and reset then act on, so each test
 * loads before it queries. Bad content, a missing file or a missing download throws a plain
 * Exception whose message names the reason.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Edify.Localisation;
using Xunit;

namespace ZenneNo.Tests
{
    public class LocalisationControllerTests
    {
        /// <summary>
        /// Three entries in two groups, menu and popup; only popup_ok has rtl true, so the lookup
        /// test can tell that the flag is really read.
        /// </summary>
        private const string English = "[{\"key\":\"menu_title\",\"value\":\"Title\",\"rtl\":false}," +
            "{\"key\":\"menu_exit\",\"value\":\"Exit\",\"rtl\":false}," +
            "{\"key\":\"popup_ok\",\"value\":\"OK\",\"rtl\":true}]";

        private static string WriteFile(string json)
        {
            // Each call gets a new folder, so tests never share or overwrite each other's file.
            string path = Path.Combine(TestFolder.NewFolder(), "localisation-en-GB.json");
            File.WriteAllText(path, json);
            return path;
        }

        [Fact]
        public void LoadsALocalFileAndLooksAKeyUp()
        {
            var controller = new LocalisationController();
            controller.DeserialiseJsonFile(WriteFile(English));

            Assert.Equal(3, controller.ReturnTranslationCount());
            LocalisationData data = controller.ReturnLocalisationValues("popup_ok");
            Assert.Equal("OK", data.value);
            Assert.True(data.rtl);
            // An unknown key gives null rather than throwing.
            Assert.Null(controller.ReturnLocalisationValues("popup_cancel"));
        }

        [Fact]
        public void FilterKeepsWantedGroupsAndResetReloads()
        {
            var controller = new LocalisationController();
            string path = WriteFile(English);
            controller.DeserialiseJsonFile(path);

            // Only keys whose group prefix is in the list survive: menu_title and menu_exit go,
            // and popup_ok stays.
            controller.FilterDictionary(new List<string> { "popup" });
            Assert.Equal(new[] { "popup_ok" }, controller.LocalisationContainer().Keys);

            // Removal matches the start of the key, so the partial prefix pop still takes popup_ok
            // and the count falls from 1 to 0.
            controller.RemoveKeyFromDictionary("pop");
            Assert.Equal(0, controller.ReturnTranslationCount());

            // Resetting with the path reloads all 3 entries from disk; with no arguments it only
            // empties the dictionary.
            controller.ResetDictionary(path, false);
            Assert.Equal(3, controller.ReturnTranslationCount());
            controller.ResetDictionary();
            Assert.Equal(0, controller.ReturnTranslationCount());
        }

        /// <summary>
        /// The cases are an empty array, the same key twice and an empty key, whose message gives
        /// its entry index 0.
        /// </summary>
        [Theory]
        [InlineData("[]", "JSON String is Invalid")]
        [InlineData("[{\"key\":\"a_b\",\"value\":\"1\"},{\"key\":\"a_b\",\"value\":\"2\"}]", "duplicated Key a_b")]
        [InlineData("[{\"key\":\"\",\"value\":\"1\"}]", "invalid Key at entry: 0")]
        public void ABadFileIsRefused(string json, string reason)
        {
            var controller = new LocalisationController();

            Exception error = Assert.Throws<Exception>(() => controller.DeserialiseJsonFile(WriteFile(json)));
            Assert.Contains(reason, error.Message);
        }

        /// <summary>
        /// The file the launcher ships and loads first: it must load, and the upload limit text
        /// must hold the placeholders that Project.CanUploadLesson fills in.
        /// </summary>
        [Fact]
        public void TheLaunchersEnglishFileLoads()
        {
            var controller = new LocalisationController();
            // The shipped file is read from the output folder, so it has to be copied there with
            // the build.
            controller.DeserialiseJsonFile(Path.Combine(AppContext.BaseDirectory, "Localisation", "localisation-en-GB.json"));

            string warning = controller.ReturnLocalisationValues("Launcher_LessonUploadThresholdReachedWarning").value;
            Assert.All(new[] { "$X", "$Y", "$Z" }, placeholder => Assert.Contains(placeholder, warning));
            Assert.Contains("$X", controller.ReturnLocalisationValues("Launcher_Session_InviteLimitMessage").value);
            Assert.Contains("{0}", controller.ReturnLocalisationValues("Launcher_Main_Greeting").value);
        }

        [Fact]
        public void AMissingFileIsRefused()
        {
            var controller = new LocalisationController();

            Exception error = Assert.Throws<Exception>(() => controller.DeserialiseJsonFile(Path.Combine(TestFolder.NewFolder(), "none.json")));
            Assert.Contains("File Doesn't Exist", error.Message);
        }

        [Fact]
        public void DeleteFileRemovesADownloadedFileAndRefusesAMissingOne()
        {
            var controller = new LocalisationController();
            // The download folder may not exist yet on a clean run, so it is created first.
            Directory.CreateDirectory(controller.DownloadLocation);
            string path = Path.Combine(controller.DownloadLocation, "delete-me.json");
            File.WriteAllText(path, English);

            controller.DeleteFile("delete-me.json");
            Assert.False(File.Exists(path));
            // A second delete of the same name throws because the file is already gone.
            Assert.Throws<Exception>(() => controller.DeleteFile("delete-me.json"));
        }
    }
}
