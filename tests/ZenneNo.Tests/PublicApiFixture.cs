/*
 * Seeds and starts the PublicApi server once per test collection: InitializeAsync writes a seed
 * JSON of client id, accounts, licence types and applications, builds the server on a free
 * loopback port and records its address, and DisposeAsync stops it. Tests sign in with the account
 * constants and publish files through ServeFile.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Xunit;

namespace ZenneNo.Tests
{
    /// <summary>
    /// Starts stubs/PublicApi in-process on 127.0.0.1 with a seed and a files folder of the test's
    /// own, shared by every test of the PublicApi collection.
    /// </summary>
    public class PublicApiFixture : IAsyncLifetime
    {
        /// <summary>
        /// These values are also written into the seed, so tests can refer to them without reading
        /// the seed back.
        /// </summary>
        public const string ClientId = "test-client";
        public const string TeacherEmail = "teacher@test.example";
        public const string TeacherPassword = "teacher-password";
        public const string PupilEmail = "pupil@test.example";
        public const string OutsiderEmail = "outsider@other.example";
        public const string LicenceTypeId = "5b0c0e5e-8f38-4c7e-9a51-3c1d2f0a7b11";

        private WebApplication m_App;

        public string Url { get; private set; }
        /// <summary>
        /// Created with the fixture, before the server starts, because its path is passed to the
        /// server as the Files option.
        /// </summary>
        public string FilesFolder { get; } = TestFolder.NewFolder();

        public async Task InitializeAsync()
        {
            string seed = Path.Combine(TestFolder.NewFolder(), "seed.json");
            // Two accounts share the School organisation and one belongs elsewhere, which the
            // lesson and event visibility tests rely on.
            var accounts = new[] { (TeacherEmail, TeacherPassword, "School"), (PupilEmail, "pupil-password", "School"), (OutsiderEmail, "outsider-password", "Other") };
            // The seed gives the licence 25 event participants and 3 lesson uploads, and lists the
            // applications with sort priorities opposite to their order here, so a sorted listing
            // shows the server's ordering rather than echoing the seed.
            File.WriteAllText(seed, JsonSerializer.Serialize(new
            {
                ClientId,
                Accounts = accounts.Select(a => new { Email = a.Item1, Password = a.Item2, FirstName = "First", LastName = "Last", OrganisationName = a.Item3, LicenceTypeId }),
                LicenceTypes = new[] { new { LicenceId = LicenceTypeId, LicenceName = "Corporate", Policies = new { Events = new { MaxParticipants = 25 }, Lessons = new { MaxLessonUploadCount = 3 } } } },
                Applications = new[]
                {
                    new { AppId = "11111111-1111-1111-1111-111111111111", AppDisplayName = "Second", SortPriority = 2, ReleaseVersion = "2.0" },
                    new { AppId = "22222222-2222-2222-2222-222222222222", AppDisplayName = "First", SortPriority = 1, ReleaseVersion = "1.0" },
                },
            }));
            // Port 0 lets the system pick a free port; the real address is only known after
            // StartAsync, from Urls.
            m_App = PublicApi.PublicApiServer.Build(new[] { "--urls", "http://127.0.0.1:0", "--Seed=" + seed, "--Files=" + FilesFolder });
            await m_App.StartAsync();
            Url = m_App.Urls.First();
        }

        public async Task DisposeAsync()
        {
            await m_App.DisposeAsync();
        }

        /// <summary>
        /// Writes a file that the stand-in serves under /files.
        /// </summary>
        public string ServeFile(string relativePath, string contents)
        {
            string path = Path.Combine(FilesFolder, relativePath);
            // Nested relative paths such as localisation/name.json get their folders created
            // first.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, contents);
            return Url + "/files/" + relativePath;
        }
    }

    [CollectionDefinition("PublicApi")]
    public class PublicApiCollection : ICollectionFixture<PublicApiFixture> { }
}
