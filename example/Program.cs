// The libraries' calls as the launcher makes them, against the stand-in server:
//   dotnet run --project example -- http://127.0.0.1:5080 [email] [password]
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Newtonsoft.Json;
using Edify.Localisation;
using SyviZa.Data;
using SyviZa.Events;
using SyviZa.Events.Data;
using SyviZa.Lessons;
using SyviZa.Lessons.Data;
using SyviZa.Users;
using ZenneNo.Shared;
using ZenneNo.Shared.Archive;

// Positional arguments override the defaults in order: url, email, password. Passing only a url
// keeps the default email and password.
string url = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
string email = args.Length > 1 ? args[1] : "teacher@school.example";
string password = args.Length > 2 ? args[2] : "change-me";

var users = new UsersAPI(url);
var login = await users.LoginAsync(email, password);
Console.WriteLine($"login: {login.Success} {login.Message}");
// A failed login exits with code 1 before any call needs the token; a full run ends with 0.
if (!login.Success)
{
    return 1;
}
// The token from Data is passed to every later call.
string token = login.Data;
var account = (await users.GetAccountAsync(token)).Data.Value;
Console.WriteLine($"account: {account.FirstName} {account.LastName} <{account.Email}>, {account.Organisation?.OrganisationName}, licence {account.Licence?.LicenceTypeName}");

var lessons = new LessonsAPI(url);
// The new lesson's ShareId, as a string, is the id for the update, read-back and delete that
// follow. The run therefore leaves no lesson behind.
var upload = await lessons.UploadLessonAsync(new Lesson { Name = "Example lesson", Description = "Uploaded by the example", Created = DateTime.UtcNow }, token);
string shareId = upload.Data.Value.ShareId.ToString();
Console.WriteLine($"lesson uploaded: {upload.Success}, share id {shareId}");
await lessons.UpdateLessonAsync(shareId, new UpdateLesson { Description = "Changed by the example" }, token);
Console.WriteLine($"lesson read back: {(await lessons.GetLessonAsync(shareId, token)).Data.Value.Description}");
// Returns the caller's own lessons, oldest upload first.
var own = await lessons.GetLessonsAsync(new GetLessonsQueries { SortBy = "ascending" }, token);
Console.WriteLine($"own lessons: {string.Join(", ", own.Data.Select(l => l.Value.Name))}");
Console.WriteLine($"lesson deleted: {(await lessons.DeleteLessonAsync(shareId, token)).Success}");

var events = new EventsAPI(url);
// The EventId is chosen here so the later delete can name it. A participant whose address has no
// account on the server is reported in UnregisteredAccounts.
var ev = new Event { EventId = Guid.NewGuid(), Title = "Example event", Host = email, StartDate = DateTime.UtcNow.AddDays(1), EndDate = DateTime.UtcNow.AddDays(1).AddHours(1), Tags = new[] { "example" }, Participants = new[] { new Account { Email = "nobody@school.example" } } };
var created = await events.CreateEventAsync(ev, token);
Console.WriteLine($"event created: {created.Success}, unregistered: {string.Join(", ", created.Data.Value.UnregisteredAccounts)}");
var listed = await events.GetEventsAsync(new GetEventsQueries { Tags = new[] { "example" }, SortBy = "ascending" }, token);
Console.WriteLine($"events tagged example: {listed.Data.Length}");
Console.WriteLine($"event deleted: {(await events.DeleteEventAsync(ev.EventId.ToString(), token)).Success}");

var localisation = new LocalisationController { CloudLocation = url + "/files/localisation" };
await localisation.DownloadAndDeserialise("localisation-en-GB.json");
// The ?. prints an empty value instead of throwing when General_OK has no entry.
Console.WriteLine($"localisation: {localisation.ReturnTranslationCount()} keys in {localisation.DownloadLocation}, General_OK = {localisation.ReturnLocalisationValues("General_OK")?.value}");

// A lesson file: its session data is written and read back as the launcher does.
string lessonFile = Path.Combine(Path.GetTempPath(), $"example.{SessionArchive.Extension}");
// File.Delete does not throw for a missing file, so a rerun starts from an empty archive. The
// create-and-dispose writes an empty zip for SessionArchive to load.
File.Delete(lessonFile);
ZipFile.Open(lessonFile, ZipArchiveMode.Create).Dispose();
var archive = new SessionArchive(lessonFile);
await archive.LoadAsync();
await archive.AddJson(JsonConvert.SerializeObject(new SessionData { SessionInfo = new SessionInfo { ID = Guid.NewGuid().ToString(), Title = "Example lesson" } }), SessionArchive.SessionData_Path);
using (var reader = new StreamReader(archive.GetFileStream(SessionArchive.SessionData_Path)))
{
    // The entry is read as a JSON string first, and that string is then parsed as SessionData.
    // This matches the serialised text that AddJson was given.
    var sessionData = JsonConvert.DeserializeObject<SessionData>((string)new JsonSerializer().Deserialize(reader, typeof(string)));
    Console.WriteLine($"session archive {lessonFile}: {sessionData.SessionInfo.Title} ({sessionData.SessionInfo.ID})");
}
// The archive is closed before exiting with code 0.
archive.Close();
return 0;
