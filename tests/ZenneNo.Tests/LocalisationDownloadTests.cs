/*
 * Drives LocalisationController downloads against the shared local server: a file written into the
 * server's files folder is fetched into DownloadLocation, loaded, and reported through
 * DownloadCompleted. A later request for the same name compares MD5s and skips both the write and
 * the event when they match.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Edify.Localisation;
using Xunit;

namespace ZenneNo.Tests
{
    /// <summary>
    /// Joining the collection shares one running server with the other API tests.
    /// </summary>
    [Collection("PublicApi")]
    public class LocalisationDownloadTests
    {
        private readonly PublicApiFixture m_Api;

        public LocalisationDownloadTests(PublicApiFixture api)
        {
            m_Api = api;
        }

        [Fact]
        public async Task DownloadsTheFileAgainOnlyWhenItsMd5Differs()
        {
            const string fileName = "localisation-download-test.json";
            m_Api.ServeFile("localisation/" + fileName, "[{\"key\":\"menu_title\",\"value\":\"Title\",\"rtl\":false}]");
            var controller = new LocalisationController { CloudLocation = m_Api.Url + "/files/localisation" };
            // Nullable so that null can mean the event was never raised.
            bool? completed = null;
            controller.DownloadCompleted += success => completed = success;

            await controller.DownloadAndDeserialise(fileName);
            string local = Path.Combine(controller.DownloadLocation, fileName);
            Assert.True(completed);
            Assert.Equal("Title", controller.ReturnLocalisationValues("menu_title").value);

            // Same MD5: the local copy is kept as it is.
            DateTime old = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // The old timestamp shows whether the file is written again: an unchanged MD5 must
            // leave it exactly as set.
            File.SetLastWriteTimeUtc(local, old);
            completed = null;
            await controller.DownloadAndDeserialise(fileName);
            Assert.Null(completed);
            Assert.Equal(old, File.GetLastWriteTimeUtc(local));

            // A changed file on the server is fetched again.
            m_Api.ServeFile("localisation/" + fileName, "[{\"key\":\"menu_title\",\"value\":\"Heading\",\"rtl\":false}]");
            await controller.DownloadAndDeserialise(fileName);
            Assert.True(completed);
            Assert.Equal("Heading", controller.ReturnLocalisationValues("menu_title").value);
        }

        [Fact]
        public async Task AMissingRemoteFileIsAnError()
        {
            var controller = new LocalisationController { CloudLocation = m_Api.Url + "/files/localisation" };
            int completions = 0;
            controller.DownloadCompleted += success => completions++;

            // A missing remote file surfaces as an exception from the awaited call.
            await Assert.ThrowsAsync<Exception>(() => controller.DownloadAndDeserialise("localisation-none.json"));

            // The failed download leaves nothing behind to report the next one twice.
            m_Api.ServeFile("localisation/localisation-after-error.json", "[{\"key\":\"menu_title\",\"value\":\"Title\",\"rtl\":false}]");
            completions = 0;
            await controller.DownloadAndDeserialise("localisation-after-error.json");
            // Counting from zero after the failure, exactly one report is expected for one
            // successful download.
            Assert.Equal(1, completions);
        }
    }
}
