// Stand-in for Auth0.OidcClient.WPF (Auth0Client and Auth0ClientOptions), which no registry here
// serves. It holds only what the launcher calls and hands the work on to the served
// IdentityModel.OidcClient, with the tenant https://{Domain} as the authority.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IdentityModel.Client;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;

namespace Auth0.OidcClient
{
    /// <summary>
    /// The tenant and the application that sign-in runs against.
    /// </summary>
    public class Auth0ClientOptions
    {
        public string Domain { get; set; }
        public string ClientId { get; set; }
        public string Scope { get; set; }
        /// <summary>
        /// Shows the tenant's sign-in and sign-out pages.
        /// </summary>
        public IBrowser Browser { get; set; }
    }

    public class Auth0Client
    {
        private readonly IdentityModel.OidcClient.OidcClient m_OidcClient;

        /// <summary>
        /// Sign-in returns to https://{Domain}/callback, which the tenant's application must list
        /// among its allowed callback and logout addresses.
        /// </summary>
        public Auth0Client(Auth0ClientOptions options)
        {
            string redirectUri = $"https://{options.Domain}/callback";
            m_OidcClient = new IdentityModel.OidcClient.OidcClient(new OidcClientOptions
            {
                Authority = $"https://{options.Domain}",
                ClientId = options.ClientId,
                Scope = options.Scope,
                Browser = options.Browser,
                RedirectUri = redirectUri,
                PostLogoutRedirectUri = redirectUri,
            });
        }

        /// <summary>
        /// Opens the sign-in page; extraParameters (such as the audience) go with the authorise
        /// request.
        /// </summary>
        public Task<LoginResult> LoginAsync(IDictionary<string, string> extraParameters = null)
        {
            return m_OidcClient.LoginAsync(new LoginRequest { FrontChannelExtraParameters = ToParameters(extraParameters) });
        }

        /// <summary>
        /// Ends the session at the tenant through its end-session page. The tenant's own session
        /// alone is ended, so federated and extraParameters change nothing here.
        /// </summary>
        public async Task<BrowserResultType> LogoutAsync(bool federated = false, IDictionary<string, string> extraParameters = null)
        {
            LogoutResult result = await m_OidcClient.LogoutAsync(new LogoutRequest());
            if (!result.IsError)
            {
                return BrowserResultType.Success;
            }
            return Enum.TryParse(result.Error, out BrowserResultType type) ? type : BrowserResultType.UnknownError;
        }

        public Task<RefreshTokenResult> RefreshTokenAsync(string refreshToken, IDictionary<string, string> extraParameters = null)
        {
            return m_OidcClient.RefreshTokenAsync(refreshToken, ToParameters(extraParameters));
        }

        private static Parameters ToParameters(IDictionary<string, string> values)
        {
            var parameters = new Parameters();
            if (values != null)
            {
                foreach (KeyValuePair<string, string> value in values)
                {
                    parameters.Add(value.Key, value.Value);
                }
            }
            return parameters;
        }
    }
}
