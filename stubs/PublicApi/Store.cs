// Stand-in for the public web API: the in-memory store behind PublicApiServer. Accounts, licence
// types and applications come from the seed file it is started with; lessons, events, tokens and
// settings live in memory until it stops.
using System.Buffers.Text;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace PublicApi
{
    /// <summary>
    /// An account the stand-in was started with; the password is what login checks.
    /// </summary>
    public class SeedAccount
    {
        public string Email { get; set; }
        public string Password { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string OrganisationName { get; set; }
        public string LicenceTypeId { get; set; }

        public Guid AccountId => Store.StableGuid("account:" + Email.ToLowerInvariant());
        public Guid OrganisationId => Store.StableGuid("organisation:" + OrganisationName);
    }

    /// <summary>
    /// A lesson as SyviZa's ResponseLesson reads it.
    /// </summary>
    public class StoredLesson
    {
        public Guid ShareId { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public bool IsPublic { get; set; }
        public DateTime Created { get; set; }
        public DateTime UploadDate { get; set; }
        public long ContentLength { get; set; }
        public bool Uploaded { get; set; }
        public string UploadedBy { get; set; }
        public object Organisation { get; set; }
        public Uri DownloadLink { get; set; }
        public string[] Tags { get; set; }
        public string[] Thumbnails { get; set; }
        public string[] Attachments { get; set; }
        public FileToken Token { get; set; }
        internal Guid OrganisationId { get; set; }
    }

    /// <summary>
    /// An event as SyviZa's ResponseEvent and GetEventsResponseEvent read it.
    /// </summary>
    public class StoredEvent
    {
        public Guid EventId { get; set; }
        public bool IsPublic { get; set; }
        public string Title { get; set; }
        public string Description { get; set; }
        public Uri Thumbnail { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public string ShareId { get; set; }
        public string[] Categories { get; set; }
        public string[] Tags { get; set; }
        public byte MaxAttendies { get; set; }
        public string Host { get; set; }
        public string[] CoHosts { get; set; }
        public string[] Participants { get; set; }
        public FileToken Token { get; set; }
    }

    public class FileToken
    {
        public Uri BaseUrl { get; set; }
        public string SasToken { get; set; }
    }

    /// <summary>
    /// Everything the stand-in knows. One lock guards it all; the requests are few.
    /// </summary>
    public class Store
    {
        private readonly object m_Lock = new object();
        private readonly List<SeedAccount> m_Accounts;
        private readonly JsonArray m_LicenceTypes;
        private readonly JsonArray m_Applications;
        private readonly Dictionary<string, SeedAccount> m_Tokens = new Dictionary<string, SeedAccount>();
        private readonly Dictionary<Guid, JsonObject> m_Settings = new Dictionary<Guid, JsonObject>();

        public string ClientId { get; }
        public string FilesFolder { get; }
        public Dictionary<Guid, StoredLesson> Lessons { get; } = new Dictionary<Guid, StoredLesson>();
        public Dictionary<Guid, StoredEvent> Events { get; } = new Dictionary<Guid, StoredEvent>();
        public object Lock => m_Lock;

        public Store(string seedPath, string filesFolder)
        {
            JsonObject seed = JsonNode.Parse(File.ReadAllText(seedPath)).AsObject();
            var options = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };
            m_Accounts = seed["Accounts"]?.Deserialize<List<SeedAccount>>(options) ?? new List<SeedAccount>();
            m_LicenceTypes = seed["LicenceTypes"]?.AsArray() ?? new JsonArray();
            m_Applications = seed["Applications"]?.AsArray() ?? new JsonArray();
            ClientId = (string)seed["ClientId"];
            FilesFolder = Path.GetFullPath(filesFolder);
        }

        #region Accounts

        /// <summary>
        /// A new token for the account whose email and password match, or null.
        /// </summary>
        public string Login(string email, string password)
        {
            SeedAccount account = FindAccount(email);
            if (account == null || account.Password != password)
            {
                return null;
            }
            string token = NewSecret();
            lock (m_Lock)
            {
                m_Tokens[token] = account;
            }
            return token;
        }

        /// <summary>
        /// The account of a token that login handed out, else the seed account named by the email
        /// claim of a JWT (the access token the launcher signs in with), else null.
        /// </summary>
        public SeedAccount AccountForToken(string token)
        {
            lock (m_Lock)
            {
                if (token != null && m_Tokens.TryGetValue(token, out SeedAccount account))
                {
                    return account;
                }
            }
            return FindAccount(EmailClaim(token));
        }

        /// <summary>
        /// The email claim of a JWT's payload, or null when the token is no JWT or has none.
        /// </summary>
        private static string EmailClaim(string token)
        {
            string[] parts = token?.Split('.');
            if (parts == null || parts.Length != 3)
            {
                return null;
            }
            try
            {
                // The payload alone is read: the signature is not checked.
                return (string)JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]))?["email"];
            }
            catch (Exception error) when (error is FormatException || error is JsonException || error is InvalidOperationException)
            {
                return null;
            }
        }

        public SeedAccount FindAccount(string email)
        {
            return m_Accounts.FirstOrDefault(a => string.Equals(a.Email, email, StringComparison.OrdinalIgnoreCase));
        }

        public JsonObject LicenceType(string licenceTypeId)
        {
            return m_LicenceTypes.Select(t => t.AsObject()).FirstOrDefault(t => (string)t["LicenceId"] == licenceTypeId);
        }

        /// <summary>
        /// The applications whose AppId matches (all of them when appId is blank), by SortPriority,
        /// highest first when sortBy is "descending".
        /// </summary>
        public JsonNode[] Applications(string appId, string sortBy)
        {
            IEnumerable<JsonNode> apps = m_Applications.Where(a => string.IsNullOrWhiteSpace(appId) || string.Equals((string)a["AppId"], appId, StringComparison.OrdinalIgnoreCase));
            apps = sortBy == "descending" ? apps.OrderByDescending(a => (int?)a["SortPriority"] ?? 0) : apps.OrderBy(a => (int?)a["SortPriority"] ?? 0);
            return apps.Select(a => a.DeepClone()).ToArray();
        }

        public JsonObject Settings(SeedAccount account)
        {
            lock (m_Lock)
            {
                if (!m_Settings.TryGetValue(account.AccountId, out JsonObject settings))
                {
                    settings = new JsonObject();
                    m_Settings[account.AccountId] = settings;
                }
                return (JsonObject)settings.DeepClone();
            }
        }

        /// <summary>
        /// Copies every non-null value of the patch into the account's settings; null values and
        /// missing groups leave what is stored.
        /// </summary>
        public JsonObject UpdateSettings(SeedAccount account, JsonObject patch)
        {
            lock (m_Lock)
            {
                Settings(account);
                Merge(m_Settings[account.AccountId], patch);
                return (JsonObject)m_Settings[account.AccountId].DeepClone();
            }
        }

        private static void Merge(JsonObject target, JsonObject patch)
        {
            foreach (KeyValuePair<string, JsonNode> entry in patch)
            {
                if (entry.Value == null)
                {
                    continue;
                }
                if (entry.Value is JsonObject group)
                {
                    if (!(target[entry.Key] is JsonObject stored))
                    {
                        stored = new JsonObject();
                        target[entry.Key] = stored;
                    }
                    Merge(stored, group);
                }
                else
                {
                    target[entry.Key] = entry.Value.DeepClone();
                }
            }
        }

        #endregion

        #region Helpers

        /// <summary>
        /// A token for a file under the stand-in's file folder. It is a random secret and grants
        /// nothing by itself.
        /// </summary>
        public FileToken NewFileToken(string baseUrl, string folder)
        {
            return new FileToken { BaseUrl = new Uri(baseUrl + "/files/" + folder), SasToken = "sig=" + NewSecret() };
        }

        public static string NewSecret()
        {
            return Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        public static Guid StableGuid(string text)
        {
            return new Guid(MD5.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)));
        }

        #endregion
    }
}
