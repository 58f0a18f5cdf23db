// Stand-in for the public web API that SyviZa calls (users, lessons, events, applications, licence
// types, account settings) and for the file host that Edify.Localisation and
// ZenneNo.Shared.Utilities.WebApi read from. The real servers can't be had here. Every reply uses
// SyviZa's envelope {Data, Success, Message, Errors}.
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace PublicApi
{
    public static class PublicApiServer
    {
        #region Bodies

        public record LoginBody(string Email, string Password);
        public record AccountBody(string Email);
        public record ThumbnailBody(string FileName);

        public record LessonBody(string Name, string Description, bool IsPublic, bool Uploaded, long ContentLength, DateTime Created,
            Uri DownloadLink, string[] Tags, string[] Attachments, string[] Thumbnails);

        public record UpdateLessonBody(string Name, string Description, bool? Uploaded, long? ContentLength, string[] Tags,
            string[] Attachments, string[] Thumbnails, bool? IsPublic);

        public record EventBody(Guid EventId, bool? IsPublic, string Title, string Description, Uri Thumbnail, DateTime StartDate,
            DateTime EndDate, string ShareId, string[] Categories, string[] Tags, byte MaxAttendies, string Host,
            AccountBody[] CoHosts, AccountBody[] Participants);

        #endregion

        /// <summary>
        /// The stand-in's web application. --Seed names the seed file and --Files the folder served
        /// under /files; both default to the data folder beside the program.
        /// </summary>
        public static WebApplication Build(string[] args)
        {
            WebApplicationBuilder builder = WebApplication.CreateBuilder(args);
            builder.Services.ConfigureHttpJsonOptions(options => options.SerializerOptions.PropertyNamingPolicy = null);
            WebApplication app = builder.Build();
            string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
            var store = new Store(app.Configuration["Seed"] ?? Path.Combine(dataFolder, "seed.json"), app.Configuration["Files"] ?? Path.Combine(dataFolder, "files"));

            MapUsers(app, store);
            MapLessons(app, store);
            MapEvents(app, store);
            MapFiles(app, store);
            return app;
        }

        #region Replies

        private static IResult Reply(object data, string message = null)
        {
            return Results.Json(new { Data = data, Success = true, Message = message, Errors = Array.Empty<object>() });
        }

        private static IResult Fail(int statusCode, string message, string field = null)
        {
            object[] errors = field == null ? Array.Empty<object>() : new object[] { new { Field = field, Error = message } };
            return Results.Json(new { Data = (object)null, Success = false, Message = message, Errors = errors }, statusCode: statusCode);
        }

        private static IResult NotSignedIn()
        {
            return Fail(StatusCodes.Status401Unauthorized, "A valid bearer token is required.");
        }

        private static SeedAccount Caller(HttpRequest request, Store store)
        {
            string header = request.Headers.Authorization.ToString();
            return header.StartsWith("Bearer ", StringComparison.Ordinal) ? store.AccountForToken(header.Substring("Bearer ".Length)) : null;
        }

        private static string BaseUrl(HttpRequest request)
        {
            return request.Scheme + "://" + request.Host;
        }

        #endregion

        #region Users, applications, licence types and settings

        private static void MapUsers(WebApplication app, Store store)
        {
            app.MapPost("/login", (LoginBody body) =>
            {
                string token = store.Login(body?.Email, body?.Password);
                return token == null ? Fail(StatusCodes.Status401Unauthorized, "The email or password is wrong.") : Reply(token);
            });

            app.MapGet("/account", (HttpRequest request) =>
            {
                SeedAccount account = Caller(request, store);
                if (account == null)
                {
                    return NotSignedIn();
                }
                JsonObject licenceType = store.LicenceType(account.LicenceTypeId);
                return Reply(new
                {
                    account.AccountId,
                    Auth0Id = "auth0|" + account.AccountId.ToString("N"),
                    account.Email,
                    account.FirstName,
                    account.LastName,
                    Organisation = Organisation(account),
                    Licence = new
                    {
                        LicenceId = Store.StableGuid("licence:" + account.Email),
                        LicenceTypeId = account.LicenceTypeId,
                        LicenceTypeName = (string)licenceType?["LicenceName"],
                        Policies = licenceType?["Policies"]?.DeepClone(),
                    },
                    Suspended = false,
                    Archived = false,
                });
            });

            app.MapGet("/account/settings", (HttpRequest request) =>
            {
                SeedAccount account = Caller(request, store);
                return account == null ? NotSignedIn() : Reply(store.Settings(account));
            });

            app.MapPatch("/account/settings", (HttpRequest request, JsonObject body) =>
            {
                SeedAccount account = Caller(request, store);
                return account == null ? NotSignedIn() : Reply(store.UpdateSettings(account, body ?? new JsonObject()));
            });

            app.MapGet("/applications", (HttpRequest request, string appId, string sortBy) =>
            {
                if (string.IsNullOrEmpty(store.ClientId) || request.Headers["X-Dorteto-ClientAuthorization"].ToString() != store.ClientId)
                {
                    return Fail(StatusCodes.Status401Unauthorized, "The client is not authorised.");
                }
                return Reply(store.Applications(appId, sortBy));
            });

            app.MapGet("/licence-types/{id}", (string id) =>
            {
                JsonObject licenceType = store.LicenceType(id);
                return licenceType == null ? Fail(StatusCodes.Status404NotFound, $"No licence type has the id {id}.") : Reply(licenceType.DeepClone());
            });
        }

        private static object Organisation(SeedAccount account)
        {
            return account.OrganisationName == null ? null : new { account.OrganisationId, account.OrganisationName, Suspended = false, Archived = false };
        }

        #endregion

        #region Lessons

        private static void MapLessons(WebApplication app, Store store)
        {
            app.MapPost("/lesson", (HttpRequest request, LessonBody body) =>
            {
                SeedAccount account = Caller(request, store);
                if (account == null)
                {
                    return NotSignedIn();
                }
                if (string.IsNullOrWhiteSpace(body?.Name))
                {
                    return Fail(StatusCodes.Status400BadRequest, "A lesson needs a name.", "Name");
                }
                var lesson = new StoredLesson
                {
                    ShareId = Guid.NewGuid(),
                    Name = body.Name,
                    Description = body.Description,
                    IsPublic = body.IsPublic,
                    Created = body.Created,
                    UploadDate = DateTime.UtcNow,
                    ContentLength = body.ContentLength,
                    Uploaded = body.Uploaded,
                    UploadedBy = account.Email,
                    Organisation = Organisation(account),
                    OrganisationId = account.OrganisationId,
                    DownloadLink = body.DownloadLink,
                    Tags = body.Tags ?? Array.Empty<string>(),
                    Thumbnails = body.Thumbnails ?? Array.Empty<string>(),
                    Attachments = body.Attachments ?? Array.Empty<string>(),
                    Token = store.NewFileToken(BaseUrl(request), "lessons"),
                };
                lock (store.Lock)
                {
                    store.Lessons[lesson.ShareId] = lesson;
                }
                return Reply(new { lesson.ShareId, lesson.Token });
            });

            app.MapGet("/lesson/{id}", (HttpRequest request, string id) => WithLesson(request, store, id, null, lesson => Reply(lesson)));

            // returnAll left out: the caller's own lessons; true: every lesson of the caller's
            // organisation; false: those and every public lesson.
            app.MapGet("/lessons", (HttpRequest request, bool? returnAll, string sortBy) =>
            {
                SeedAccount account = Caller(request, store);
                if (account == null)
                {
                    return NotSignedIn();
                }
                lock (store.Lock)
                {
                    IEnumerable<StoredLesson> lessons = store.Lessons.Values.Where(l =>
                        string.Equals(l.UploadedBy, account.Email, StringComparison.OrdinalIgnoreCase)
                        || (returnAll.HasValue && account.OrganisationName != null && l.OrganisationId == account.OrganisationId)
                        || (returnAll == false && l.IsPublic));
                    lessons = sortBy == "descending" ? lessons.OrderByDescending(l => l.UploadDate) : lessons.OrderBy(l => l.UploadDate);
                    return Reply(lessons.ToArray());
                }
            });

            app.MapPatch("/lesson/{id}", (HttpRequest request, string id, UpdateLessonBody body) => WithLesson(request, store, id, "change", lesson =>
            {
                lesson.Name = body.Name ?? lesson.Name;
                lesson.Description = body.Description ?? lesson.Description;
                lesson.Uploaded = body.Uploaded ?? lesson.Uploaded;
                lesson.ContentLength = body.ContentLength ?? lesson.ContentLength;
                lesson.Tags = body.Tags ?? lesson.Tags;
                lesson.Attachments = body.Attachments ?? lesson.Attachments;
                lesson.Thumbnails = body.Thumbnails ?? lesson.Thumbnails;
                lesson.IsPublic = body.IsPublic ?? lesson.IsPublic;
                return Reply(lesson.ShareId.ToString());
            }));

            app.MapDelete("/lesson/{id}", (HttpRequest request, string id) => WithLesson(request, store, id, "delete", lesson =>
            {
                store.Lessons.Remove(lesson.ShareId);
                return Reply(lesson.ShareId.ToString());
            }));
        }

        private static IResult WithLesson(HttpRequest request, Store store, string id, string ownerAction, Func<StoredLesson, IResult> then)
        {
            return WithItem(request, store, store.Lessons, id, $"No lesson has the share id {id}.", lesson => lesson.UploadedBy,
                $"Only the uploader may {ownerAction} a lesson.", ownerAction != null, (lesson, account) => then(lesson));
        }

        /// <summary>
        /// Runs then on the item with the id, for a signed-in caller; when onlyOwner is set, only
        /// the account that ownerOf names may do it.
        /// </summary>
        private static IResult WithItem<T>(HttpRequest request, Store store, Dictionary<Guid, T> items, string id, string missing,
            Func<T, string> ownerOf, string notOwner, bool onlyOwner, Func<T, SeedAccount, IResult> then)
        {
            SeedAccount account = Caller(request, store);
            if (account == null)
            {
                return NotSignedIn();
            }
            lock (store.Lock)
            {
                if (!Guid.TryParse(id, out Guid key) || !items.TryGetValue(key, out T item))
                {
                    return Fail(StatusCodes.Status404NotFound, missing);
                }
                if (onlyOwner && !string.Equals(ownerOf(item), account.Email, StringComparison.OrdinalIgnoreCase))
                {
                    return Fail(StatusCodes.Status403Forbidden, notOwner);
                }
                return then(item, account);
            }
        }

        #endregion

        #region Events

        private static void MapEvents(WebApplication app, Store store)
        {
            app.MapPost("/event", (HttpRequest request, EventBody body) =>
            {
                SeedAccount account = Caller(request, store);
                if (account == null)
                {
                    return NotSignedIn();
                }
                var ev = new StoredEvent { EventId = body.EventId == Guid.Empty ? Guid.NewGuid() : body.EventId };
                lock (store.Lock)
                {
                    if (store.Events.ContainsKey(ev.EventId))
                    {
                        return Fail(StatusCodes.Status409Conflict, $"An event with the id {ev.EventId} exists already.", "EventId");
                    }
                    object result = Apply(store, ev, body, account);
                    store.Events[ev.EventId] = ev;
                    return Reply(result);
                }
            });

            app.MapGet("/event/{id}", (HttpRequest request, string id) => WithEvent(request, store, id, null, (ev, account) => Reply(ev)));

            // The caller's events (host, co-host or participant) and every public event, filtered by
            // any of the categories and tags and by a start on or after fromDate.
            app.MapGet("/events", (HttpRequest request, string categories, string tags, DateTime? fromDate, string sortBy) =>
            {
                SeedAccount account = Caller(request, store);
                if (account == null)
                {
                    return NotSignedIn();
                }
                string[] wantedCategories = categories?.Split(',');
                string[] wantedTags = tags?.Split(',');
                lock (store.Lock)
                {
                    IEnumerable<StoredEvent> events = store.Events.Values.Where(e => e.IsPublic || Attends(e, account.Email))
                        .Where(e => wantedCategories == null || (e.Categories ?? Array.Empty<string>()).Intersect(wantedCategories).Any())
                        .Where(e => wantedTags == null || (e.Tags ?? Array.Empty<string>()).Intersect(wantedTags).Any())
                        .Where(e => fromDate == null || e.StartDate >= fromDate);
                    events = sortBy == "descending" ? events.OrderByDescending(e => e.StartDate) : events.OrderBy(e => e.StartDate);
                    return Reply(events.Select(e => new
                    {
                        e.EventId, e.IsPublic, e.Title, e.Description, e.Thumbnail, e.StartDate, e.EndDate, e.ShareId, e.Categories,
                        e.Tags, e.MaxAttendies, e.Host, e.CoHosts, e.Participants,
                        Token = e.Thumbnail == null ? null : store.NewFileToken(BaseUrl(request), "events"),
                    }).ToArray());
                }
            });

            app.MapPatch("/event/{id}", (HttpRequest request, string id, EventBody body) => WithEvent(request, store, id, "change", (ev, account) => Reply(Apply(store, ev, body, account))));

            app.MapDelete("/event/{id}", (HttpRequest request, string id) => WithEvent(request, store, id, "delete", (ev, account) =>
            {
                store.Events.Remove(ev.EventId);
                return Reply(ev.EventId.ToString());
            }));

            app.MapPost("/event/{id}/thumbnail", (HttpRequest request, string id, ThumbnailBody body) => string.IsNullOrWhiteSpace(body?.FileName)
                ? Fail(StatusCodes.Status400BadRequest, "A thumbnail needs a file name.", "FileName")
                : WithEvent(request, store, id, "set the thumbnail of", (ev, account) => Reply(store.NewFileToken(BaseUrl(request), "events"))));
        }

        /// <summary>
        /// Copies the body into the event; what the body leaves out (null, a default date or a zero
        /// cap) stays as it is. Co-hosts and participants that have no account are left out as
        /// unregistered; those of another organisation are left out of a private event as access
        /// denied.
        /// </summary>
        private static object Apply(Store store, StoredEvent ev, EventBody body, SeedAccount caller)
        {
            SeedAccount host = store.FindAccount(body.Host) ?? caller;
            var unregistered = new List<string>();
            var denied = new List<string>();
            bool isPublic = body.IsPublic ?? ev.IsPublic;
            string[] Admit(AccountBody[] accounts)
            {
                var admitted = new List<string>();
                foreach (string email in (accounts ?? Array.Empty<AccountBody>()).Select(a => a.Email))
                {
                    SeedAccount account = store.FindAccount(email);
                    if (account == null)
                    {
                        unregistered.Add(email);
                    }
                    else if (!isPublic && account.OrganisationId != host.OrganisationId)
                    {
                        denied.Add(email);
                    }
                    else
                    {
                        admitted.Add(account.Email);
                    }
                }
                return admitted.ToArray();
            }

            ev.IsPublic = isPublic;
            ev.Title = body.Title ?? ev.Title;
            ev.Description = body.Description ?? ev.Description;
            ev.Thumbnail = body.Thumbnail ?? ev.Thumbnail;
            ev.StartDate = body.StartDate == default ? ev.StartDate : body.StartDate;
            ev.EndDate = body.EndDate == default ? ev.EndDate : body.EndDate;
            ev.ShareId = body.ShareId ?? ev.ShareId ?? Convert.ToHexString(RandomNumberGenerator.GetBytes(4));
            ev.Categories = body.Categories ?? ev.Categories ?? Array.Empty<string>();
            ev.Tags = body.Tags ?? ev.Tags ?? Array.Empty<string>();
            ev.MaxAttendies = body.MaxAttendies == 0 ? ev.MaxAttendies : body.MaxAttendies;
            ev.Host = host.Email;
            ev.CoHosts = body.CoHosts == null ? ev.CoHosts ?? Array.Empty<string>() : Admit(body.CoHosts);
            ev.Participants = body.Participants == null ? ev.Participants ?? Array.Empty<string>() : Admit(body.Participants);
            return new { EventId = ev.EventId.ToString(), UnregisteredAccounts = unregistered.ToArray(), AccessDeniedAccounts = denied.ToArray() };
        }

        private static bool Attends(StoredEvent ev, string email)
        {
            return new[] { ev.Host }.Concat(ev.CoHosts).Concat(ev.Participants).Contains(email, StringComparer.OrdinalIgnoreCase);
        }


        private static IResult WithEvent(HttpRequest request, Store store, string id, string hostAction, Func<StoredEvent, SeedAccount, IResult> then)
        {
            return WithItem(request, store, store.Events, id, $"No event has the id {id}.", ev => ev.Host,
                $"Only the host may {hostAction} an event.", hostAction != null, then);
        }

        #endregion

        #region Files

        /// <summary>
        /// Serves the files folder with a Content-MD5 header (Base64 of the MD5 of the bytes). A
        /// HEAD request (Edify.Localisation sends it as "Head") gets the headers alone.
        /// </summary>
        private static void MapFiles(WebApplication app, Store store)
        {
            app.MapMethods("/files/{**path}", new[] { "GET", "HEAD" }, async (HttpContext context, string path) =>
            {
                string fullPath = Path.GetFullPath(Path.Combine(store.FilesFolder, path ?? string.Empty));
                if (!fullPath.StartsWith(store.FilesFolder + Path.DirectorySeparatorChar, StringComparison.Ordinal) || !File.Exists(fullPath))
                {
                    context.Response.StatusCode = StatusCodes.Status404NotFound;
                    return;
                }
                byte[] bytes = await File.ReadAllBytesAsync(fullPath);
                context.Response.Headers["Content-MD5"] = Convert.ToBase64String(MD5.HashData(bytes));
                context.Response.ContentType = fullPath.EndsWith(".json", StringComparison.OrdinalIgnoreCase) ? "application/json" : "application/octet-stream";
                context.Response.ContentLength = bytes.Length;
                if (!HttpMethods.IsHead(context.Request.Method))
                {
                    await context.Response.Body.WriteAsync(bytes);
                }
            });
        }

        #endregion
    }
}
