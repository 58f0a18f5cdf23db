/*
 * Checks that WebApi parses JSON files served by the shared fixture: environment asset bundle
 * lists, and home page media that links to section cards. Each test serves a file, reads its URL
 * through WebApi, asserts the parsed fields, and expects null for a path that was never served.
 */
using System.Threading.Tasks;
using ZenneNo.Shared.Utilities;
using Xunit;

namespace ZenneNo.Tests
{
    /// <summary>
    /// xUnit never runs tests in the same collection in parallel.
    /// </summary>
    [Collection("PublicApi")]
    public class WebApiTests
    {
        private readonly PublicApiFixture m_Api;

        public WebApiTests(PublicApiFixture api)
        {
            m_Api = api;
        }

        [Fact]
        public void ReadsTheEnvironmentAssetBundles()
        {
            string url = m_Api.ServeFile("environments/EdifyEnvironments.json",
                "[{\"DisplayName\":\"Lobby\",\"BaseUrl\":\"" + m_Api.Url + "/files/environments/\",\"Config\":\"Lobby.json\",\"AssetBundle\":\"Lobby.catalog\"}]");

            var collection = WebApi.GetEnvironmentAssetBundleDetails(url);

            var set = Assert.Single(collection.AssetBundleSets);
            Assert.Equal("Lobby", set.DisplayName);
            Assert.Equal("Lobby.catalog", set.AssetBundle);
            Assert.Null(WebApi.GetEnvironmentAssetBundleDetails(m_Api.Url + "/files/environments/none.json"));
        }

        [Fact]
        public async Task ReadsTheHomePageMediaAndItsSections()
        {
            string section = m_Api.ServeFile("home/news.json",
                "[{\"Title\":\"News\",\"Cards\":[{\"Title\":\"New app\",\"Summary\":\"Out now\",\"URL\":\"https://news.example/app\",\"ThumbnailURL\":\"https://news.example/app.png\"}]}]");
            // HomePageMediaURL is static, so this setting stays in place for later readers.
            WebApi.HomePageMediaURL = m_Api.ServeFile("home/HomePageMedia.json", "[{\"sectionUrls\":[\"" + section + "\"]}]");

            var media = await WebApi.GetHomePageMedia();
            // The section URL comes from the parsed media file, so this tests the whole
            // media-to-section chain.
            var sections = await WebApi.GetHomePageSectionData(Assert.Single(Assert.Single(media).sectionUrls));

            var card = Assert.Single(Assert.Single(sections).Cards);
            Assert.Equal("New app", card.Title);
            Assert.Equal("https://news.example/app.png", card.ThumbnailURL);
            // none.json is never served, so a missing file must give null rather than throw.
            Assert.Null(await WebApi.GetHomePageSectionData(m_Api.Url + "/files/home/none.json"));
        }
    }
}
