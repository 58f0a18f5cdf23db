/*
 * Checks SessionArchive, the zip-based lesson file, on archives built in fresh folders with three
 * empty entries. A test loads an archive with LoadAsync, then reads, lists or adds entries, and
 * calls Close before reopening the same path to see what reached the disk.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Newtonsoft.Json;
using ZenneNo.Shared;
using ZenneNo.Shared.Archive;
using Xunit;

namespace ZenneNo.Tests
{
    public class SessionArchiveTests
    {
        private static string NewLessonFile()
        {
            string path = Path.Combine(TestFolder.NewFolder(), "Lesson." + SessionArchive.Extension);
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                // Entries are empty; only their paths matter, including one a level down under
                // Assets/Models.
                zip.CreateEntry("Assets/picture.png");
                zip.CreateEntry("Assets/Models/model.fbx");
                zip.CreateEntry("Stages/Zone1.json");
            }
            return path;
        }

        /// <summary>
        /// Reads an entry as the launcher's Data.LoadJsonFromArchive does: one JSON string value.
        /// </summary>
        private static string ReadJson(SessionArchive archive, string path)
        {
            using (var reader = new StreamReader(archive.GetFileStream(path)))
            {
                // Deserialising to string yields the entry's text as one value; the caller parses
                // that text again into an object.
                return (string)new JsonSerializer().Deserialize(reader, typeof(string));
            }
        }

        [Fact]
        public async Task SessionDataWrittenWithAddJsonIsReadBack()
        {
            string path = NewLessonFile();
            var sessionData = new SessionData
            {
                SessionInfo = new SessionInfo
                {
                    ID = "6f1c2a4e-0000-4000-8000-000000000001",
                    Title = "Volcanoes",
                    ShareID = "abc",
                    ShareScope = LessonShareScope.OrganisationAll,
                    Tags = new List<string> { "geo" },
                    Attachments = new List<SessionFile> { new SessionFile { Name = "map", Extension = "png", URL = "Assets/picture.png" } },
                },
            };

            var archive = new SessionArchive(path);
            Assert.True(await archive.LoadAsync());
            await archive.AddJson(JsonConvert.SerializeObject(sessionData), SessionArchive.SessionData_Path);
            // Written twice, as the launcher does when it claims a lesson: the entry is replaced.
            sessionData.SessionInfo.OwnerID = "owner";
            await archive.AddJson(JsonConvert.SerializeObject(sessionData), SessionArchive.SessionData_Path);
            archive.Close();

            archive = new SessionArchive(path);
            Assert.True(await archive.LoadAsync());
            // Two decodes: ReadJson unwraps the string value, then DeserializeObject parses it
            // into SessionData.
            SessionData read = JsonConvert.DeserializeObject<SessionData>(ReadJson(archive, SessionArchive.SessionData_Path));
            archive.Close();
            Assert.Equal("owner", read.SessionInfo.OwnerID);
            // Set as OrganisationAll but checked as Uploaded_Shared_Org, so the assertion only
            // holds while both names give the same value after the round trip.
            Assert.Equal(LessonShareScope.Uploaded_Shared_Org, read.SessionInfo.ShareScope);
            Assert.Equal("geo", Assert.Single(read.SessionInfo.Tags));
            Assert.Equal("png", Assert.Single(read.SessionInfo.Attachments).Extension);
            Assert.Null(read.MediaList);
            // Lists never set keep their defaults: MediaList comes back null while ZonesList comes
            // back empty.
            Assert.Empty(read.ZonesList);
            using (ZipArchive zip = ZipFile.OpenRead(path))
            {
                // Three original entries plus one session-data entry: the second AddJson replaced
                // the first rather than adding a duplicate.
                Assert.Equal(4, zip.Entries.Count);
            }
        }

        [Fact]
        public async Task FileNamesInADirectoryAndMissingEntries()
        {
            var archive = new SessionArchive(NewLessonFile());
            Assert.True(await archive.LoadAsync());

            // Recursive listing includes the model under Assets/Models; the non-recursive one
            // keeps only the direct child.
            Assert.Equal(new[] { "Assets/picture.png", "Assets/Models/model.fbx" }, archive.GetFileNamesInDirectory("Assets", true));
            Assert.Equal(new[] { "Assets/picture.png" }, archive.GetFileNamesInDirectory("Assets", false));
            // A backslash path still finds the entry stored with forward slashes.
            Assert.NotNull(archive.GetFileStream("Stages\\Zone1.json"));
            // A missing entry gives null, not an exception.
            Assert.Null(archive.GetFileStream(SessionArchive.InfoData_Path));
            archive.Close();
        }

        [Fact]
        public async Task AMissingOrBrokenFileDoesNotLoad()
        {
            string folder = TestFolder.NewFolder();
            // Neither a missing file nor one that is not a zip throws; LoadAsync returns false for
            // both.
            Assert.False(await new SessionArchive(Path.Combine(folder, "none.edify")).LoadAsync());
            string broken = Path.Combine(folder, "broken.edify");
            File.WriteAllText(broken, "not a zip");
            Assert.False(await new SessionArchive(broken).LoadAsync());
        }
    }
}
