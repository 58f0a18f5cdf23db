/*
 * Runs the SyviZa API clients, each built from the server URL, against the shared local server
 * seeded by PublicApiFixture. Most calls need a token from UsersAPI.Login, so tests sign in first
 * and pass the token on, while applications take the client id instead. Each call returns a
 * response with Success, Message and Data, mostly wrapping the payload in Data.Value; refusals
 * come back as Success false with no exception, while an unreachable server throws WebException.
 * Tests create their own lessons and events with fresh ids, since every test in the collection
 * shares one server.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using SyviZa.AccountSettings;
using SyviZa.AccountSettings.Data.RequestDtos;
using SyviZa.Applications;
using SyviZa.Applications.Data;
using SyviZa.Data;
using SyviZa.Events;
using SyviZa.Events.Data;
using SyviZa.Lessons;
using SyviZa.Lessons.Data;
using SyviZa.LicenceTypes;
using SyviZa.Users;
using Xunit;

namespace ZenneNo.Tests
{
    /// <summary>
    /// SyviZa's calls against stubs/PublicApi, as the launcher makes them.
    /// </summary>
    [Collection("PublicApi")]
    public class SyviZaTests
    {
        private readonly PublicApiFixture m_Api;

        public SyviZaTests(PublicApiFixture api)
        {
            m_Api = api;
        }

        /// <summary>
        /// Defaults to the teacher; the assert fails with the server's message, so a broken sign-in
        /// is reported here rather than as a later null token.
        /// </summary>
        private string SignIn(string email = PublicApiFixture.TeacherEmail, string password = PublicApiFixture.TeacherPassword)
        {
            var response = new UsersAPI(m_Api.Url).Login(email, password);
            Assert.True(response.Success, response.Message);
            return response.Data;
        }

        #region Users

        [Fact]
        public async Task LoginGivesATokenThatReadsTheAccount()
        {
            var users = new UsersAPI(m_Api.Url);
            var login = await users.LoginAsync(PublicApiFixture.TeacherEmail, PublicApiFixture.TeacherPassword);
            Assert.True(login.Success);

            var account = await users.GetAccountAsync(login.Data);
            Assert.True(account.Success);
            Assert.Equal(PublicApiFixture.TeacherEmail, account.Data.Value.Email);
            Assert.Equal("School", account.Data.Value.Organisation.OrganisationName);
            // 3 is the MaxLessonUploadCount seeded for the licence type every account holds.
            Assert.Equal(3, account.Data.Value.Licence.Policies.Lessons.MaxLessonUploadCount);
        }

        [Fact]
        public void AWrongPasswordOrAnUnknownTokenIsRefused()
        {
            var users = new UsersAPI(m_Api.Url);
            var login = users.Login(PublicApiFixture.TeacherEmail, "wrong");
            Assert.False(login.Success);
            // A refused login leaves Data null and explains itself in Message.
            Assert.Null(login.Data);
            Assert.False(string.IsNullOrEmpty(login.Message));

            var account = users.GetAccount("not-a-token");
            Assert.False(account.Success);
            Assert.Null(account.Data);
        }

        [Fact]
        public async Task AServerThatCantBeReachedGivesTheNetworkError()
        {
            // Binding to port 0 and stopping at once yields a port with no listener, so the client
            // meets a refused connection.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var users = new UsersAPI($"http://127.0.0.1:{port}");

            // A network failure throws WebException from both the sync and async forms rather than
            // returning a failed response.
            Assert.Throws<WebException>(() => users.GetAccount("a-token"));
            await Assert.ThrowsAsync<WebException>(() => users.GetAccountAsync("a-token"));
        }

        #endregion

        #region Lessons

        [Fact]
        public async Task ALessonIsUploadedReadListedUpdatedAndDeleted()
        {
            string token = SignIn();
            var lessons = new LessonsAPI(m_Api.Url);
            var upload = await lessons.UploadLessonAsync(new Lesson { Name = "Volcanoes", Description = "Lava", Tags = new[] { "geo" }, Created = DateTime.UtcNow }, token);
            Assert.True(upload.Success, upload.Message);
            string shareId = upload.Data.Value.ShareId.ToString();
            // The upload answer carries the new ShareId and a non-null SAS token.
            Assert.NotNull(upload.Data.Value.Token.SasToken);

            var get = lessons.GetLesson(shareId, token);
            Assert.Equal("Volcanoes", get.Data.Value.Name);
            Assert.Equal(PublicApiFixture.TeacherEmail, get.Data.Value.UploadedBy);

            // Only Description and IsPublic are sent; the reads below show Name is kept, so unsent
            // fields are left alone.
            var update = await lessons.UpdateLessonAsync(shareId, new UpdateLesson { Description = "Magma", IsPublic = true }, token);
            Assert.True(update.Success, update.Message);
            var updated = lessons.GetLesson(shareId, token).Data.Value;
            Assert.Equal("Magma", updated.Description);
            Assert.Equal("Volcanoes", updated.Name);
            Assert.True(updated.IsPublic);

            var delete = await lessons.DeleteLessonAsync(shareId, token);
            Assert.True(delete.Success, delete.Message);
            // After deletion the same share id reads as a failure.
            Assert.False(lessons.GetLesson(shareId, token).Success);
        }

        [Fact]
        public void ListsHonourTheLessonType()
        {
            string teacher = SignIn();
            string pupil = SignIn(PublicApiFixture.PupilEmail, "pupil-password");
            string outsider = SignIn(PublicApiFixture.OutsiderEmail, "outsider-password");
            var lessons = new LessonsAPI(m_Api.Url);
            Guid own = lessons.UploadLesson(new Lesson { Name = "Own" }, teacher).Data.Value.ShareId;
            Guid colleague = lessons.UploadLesson(new Lesson { Name = "Colleague" }, pupil).Data.Value.ShareId;
            Guid publicElsewhere = lessons.UploadLesson(new Lesson { Name = "Public", IsPublic = true }, outsider).Data.Value.ShareId;

            // Every listing is made with the teacher's token, so the lesson types are judged from
            // the teacher's side.
            Guid[] List(GetLessonsQueries.LessonTypes type)
            {
                var response = lessons.GetLessons(new GetLessonsQueries { LessonType = type, SortBy = "ascending" }, teacher);
                Assert.True(response.Success, response.Message);
                return response.Data.Select(l => l.Value.ShareId).ToArray();
            }

            // UserOnly holds the teacher's own upload but not the pupil's from the same
            // organisation.
            Guid[] userOnly = List(GetLessonsQueries.LessonTypes.UserOnly);
            Assert.Contains(own, userOnly);
            Assert.DoesNotContain(colleague, userOnly);
            // Organisation adds the pupil's lesson yet still leaves out a public lesson from
            // another organisation, which only All includes.
            Guid[] organisation = List(GetLessonsQueries.LessonTypes.Organisation);
            Assert.Contains(colleague, organisation);
            Assert.DoesNotContain(publicElsewhere, organisation);
            Assert.Contains(publicElsewhere, List(GetLessonsQueries.LessonTypes.All));
        }

        [Fact]
        public void AnUnknownShareIdOrSomeoneElsesLessonIsRefused()
        {
            string teacher = SignIn();
            var lessons = new LessonsAPI(m_Api.Url);
            string unknown = Guid.NewGuid().ToString();
            Assert.False(lessons.GetLesson(unknown, teacher).Success);
            var delete = lessons.DeleteLesson(unknown, teacher);
            Assert.False(delete.Success);
            // The refusal message names the unknown id.
            Assert.Contains(unknown, delete.Message);

            string pupilsLesson = lessons.UploadLesson(new Lesson { Name = "Pupil's" }, SignIn(PublicApiFixture.PupilEmail, "pupil-password")).Data.Value.ShareId.ToString();
            // Sharing an organisation does not let the teacher update the pupil's lesson.
            Assert.False(lessons.UpdateLesson(pupilsLesson, new UpdateLesson { Name = "Mine now" }, teacher).Success);
            // An empty token is refused by upload too.
            Assert.False(lessons.UploadLesson(new Lesson { Name = "No token" }, "").Success);
        }

        #endregion

        #region Events

        [Fact]
        public async Task AnEventIsCreatedReadListedUpdatedAndDeleted()
        {
            string token = SignIn();
            var events = new EventsAPI(m_Api.Url);
            // A private event with three invitees: a registered account in the host's
            // organisation, an address with no account, and an account in another organisation.
            var ev = new Event
            {
                EventId = Guid.NewGuid(),
                IsPublic = false,
                Title = "Science week",
                StartDate = new DateTime(2030, 3, 1, 9, 0, 0, DateTimeKind.Utc),
                EndDate = new DateTime(2030, 3, 1, 10, 0, 0, DateTimeKind.Utc),
                Tags = new[] { "science" },
                MaxAttendies = 20,
                Host = PublicApiFixture.TeacherEmail,
                Participants = new[] { new Account { Email = PublicApiFixture.PupilEmail }, new Account { Email = "nobody@test.example" }, new Account { Email = PublicApiFixture.OutsiderEmail } },
            };
            var created = await events.CreateEventAsync(ev, token);
            Assert.True(created.Success, created.Message);
            // Creation still succeeds, reporting the address with no account as unregistered and
            // the other organisation's account as denied while the event is private.
            Assert.Equal(new[] { "nobody@test.example" }, created.Data.Value.UnregisteredAccounts);
            Assert.Equal(new[] { PublicApiFixture.OutsiderEmail }, created.Data.Value.AccessDeniedAccounts);
            string id = ev.EventId.ToString();

            var read = events.GetEvent(id, token).Data.Value;
            Assert.Equal("Science week", read.Title);
            Assert.Equal(20, read.MaxAttendies);
            // Participants are read back as email strings and hold only the invitee who was
            // accepted.
            Assert.Equal(new[] { PublicApiFixture.PupilEmail }, read.Participants);

            // The event matches on its tag and falls after the from-date; the next two queries
            // change only the tag or move the from-date past the event, and both drop it.
            var listed = events.GetEvents(new GetEventsQueries { Tags = new[] { "science" }, FromDate = "2030-01-01", SortBy = "ascending" }, token);
            Assert.Contains(listed.Data, e => e.Value.EventId == ev.EventId);
            Assert.DoesNotContain(events.GetEvents(new GetEventsQueries { Tags = new[] { "art" }, SortBy = "ascending" }, token).Data, e => e.Value.EventId == ev.EventId);
            Assert.DoesNotContain(events.GetEvents(new GetEventsQueries { FromDate = "2031-01-01", SortBy = "ascending" }, token).Data, e => e.Value.EventId == ev.EventId);

            ev.Title = "Science fortnight";
            ev.IsPublic = true;
            var updated = await events.UpdateEventAsync(ev, token);
            Assert.True(updated.Success, updated.Message);
            // Once the event is public, the outside account is no longer denied.
            Assert.Empty(updated.Data.Value.AccessDeniedAccounts);
            Assert.Equal("Science fortnight", events.GetEvent(id, token).Data.Value.Title);

            Assert.True((await events.DeleteEventAsync(id, token)).Success);
            Assert.False(events.GetEvent(id, token).Success);
        }

        [Fact]
        public void TheHostGetsAThumbnailTokenAndOthersAreRefused()
        {
            string token = SignIn();
            var events = new EventsAPI(m_Api.Url);
            var ev = new Event { EventId = Guid.NewGuid(), Title = "Art", Host = PublicApiFixture.TeacherEmail, StartDate = DateTime.UtcNow, EndDate = DateTime.UtcNow };
            Assert.True(events.CreateEvent(ev, token).Success);

            // Thumbnail responses carry BaseUrl and SasToken directly in Data, without the Value
            // wrapper.
            var thumbnail = events.CreateThumbnailSASToken(ev.EventId.ToString(), new Thumbnail { FileName = "art.png" }, token);
            Assert.True(thumbnail.Success, thumbnail.Message);
            Assert.NotNull(thumbnail.Data.BaseUrl);
            Assert.False(string.IsNullOrEmpty(thumbnail.Data.SasToken));

            string pupil = SignIn(PublicApiFixture.PupilEmail, "pupil-password");
            // The pupil is not the host, so both the thumbnail token and deletion are refused.
            Assert.False(events.CreateThumbnailSASToken(ev.EventId.ToString(), new Thumbnail { FileName = "art.png" }, pupil).Success);
            Assert.False(events.DeleteEvent(ev.EventId.ToString(), pupil).Success);
            // An unknown event id is refused even with the host's token.
            Assert.False(events.GetEvent(Guid.NewGuid().ToString(), token).Success);
        }

        #endregion

        #region Applications, licence types and settings

        [Fact]
        public async Task ApplicationsNeedTheClientHeader()
        {
            var applications = new ApplicationsAPI(m_Api.Url);
            // Applications are requested with the seeded client id rather than a user token.
            var listed = await applications.GetApplicationsAsync(new GetApplicationsQueries { SortBy = "ascending" }, PublicApiFixture.ClientId);
            Assert.True(listed.Success, listed.Message);
            // Ascending order gives First then Second, the reverse of their seed order.
            Assert.Equal(new[] { "First", "Second" }, listed.Data.Select(a => a.Value.AppDisplayName));

            // Filtering by AppId returns just that application.
            var one = applications.GetApplications(new GetApplicationsQueries { AppId = "11111111-1111-1111-1111-111111111111", SortBy = "ascending" }, PublicApiFixture.ClientId);
            Assert.Equal("2.0", Assert.Single(one.Data).Value.ReleaseVersion);

            // A client id the server does not know is refused.
            Assert.False(applications.GetApplications(new GetApplicationsQueries { SortBy = "ascending" }, "another-client").Success);
        }

        [Fact]
        public async Task LicenceTypeInfoIsFoundById()
        {
            var licenceTypes = new LicenceTypeInfoAPI(m_Api.Url);
            var info = await licenceTypes.GetLicenceTypeInfoAsync(PublicApiFixture.LicenceTypeId);
            Assert.True(info.Success, info.Message);
            Assert.Equal("Corporate", info.Data.Value.LicenceName);
            // 25 is the MaxParticipants seeded under the Corporate licence type's event policy.
            Assert.Equal(25, info.Data.Value.Policies.Events.MaxParticipants);

            Assert.False(licenceTypes.GetLicenceTypeInfo("unknown").Success);
        }

        [Fact]
        public async Task AccountSettingsChangeOnlyWhatIsSent()
        {
            string token = SignIn(PublicApiFixture.OutsiderEmail, "outsider-password");
            var settings = new AccountSettingsAPI(m_Api.Url);
            var first = await settings.UpdateAccountSettingsAsync(new RequestAccountSettings
            {
                AudioSettings = new AudioSettings { MasterVolume = 0.5f, MicMutedByDefault = true },
                AccessibilitySettings = new AccessibilitySettings { LocalisationFile = "localisation-en-GB.json" },
            }, token);
            Assert.True(first.Success, first.Message);

            // The second update sends only MasterVolume, at 0.
            settings.UpdateAccountSettings(new RequestAccountSettings { AudioSettings = new AudioSettings { MasterVolume = 0f } }, token);

            var read = (await settings.GetAccountSettingsAsync(token)).Data.Value;
            Assert.Equal(0f, read.AudioSettings.MasterVolume);
            // MicMutedByDefault and the localisation file survive from the first update, so
            // settings are merged rather than replaced, inside AudioSettings as well.
            Assert.True(read.AudioSettings.MicMutedByDefault);
            Assert.Equal("localisation-en-GB.json", read.AccessibilitySettings.LocalisationFile);
            // Reading settings with an empty token fails.
            Assert.False(settings.GetAccountSettings("").Success);
        }

        #endregion
    }
}
