/*
 * Wraps an Auth0 OIDC client as a lazily created singleton for login, logout and token refresh,
 * and reads and writes the tokens held in Data.Instance. LoadAuth0Handler builds the instance and
 * then runs SetupAuth0, which creates the client and the WebView browser that every request needs.
 * Each request closes the authentication window once it returns. Token checks are serialised by
 * one static semaphore. Each check reports its outcome both as a return value and through static
 * Action callbacks that callers assign.
 */
using Auth0.OidcClient;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using IdentityModel.OidcClient.Results;
using ZenneNo.Logger;
using Serilog;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;

namespace ZenneNo.Utilities
{
	public class Auth0Handler
	{
		public enum Auth0ErrorType
		{
			UserCancel,
			Forbidden,
			LicenceError,
			Error
		}

		#region Members

		private Auth0Client m_Auth0Client;
		private Dictionary<string, string> m_Auth0ClientExtraParameters;
		private readonly ILogger m_Logger;

		private LauncherWebViewBrowser m_Auth0WebBrowser;

		/// <summary>
		/// Static, so all instances share one gate. CheckAccessTokenExpiry holds it for its whole
		/// run, including any refresh it starts.
		/// </summary>
		private static SemaphoreSlim m_SemaphoreSlim = new SemaphoreSlim(1, 1);

		/// <summary>
		/// Lazy runs LoadAuth0Handler once, on the first access to Instance, and concurrent first
		/// callers get the same object.
		/// </summary>
		private static readonly Lazy<Auth0Handler> ms_Instance = new Lazy<Auth0Handler>(LoadAuth0Handler);

		#endregion

		#region Static

		/// <summary>
		/// Instance of the Auth0Handler singleton implementation
		/// </summary>
		static Auth0Handler m_Instance
		{
			get
			{
				return ms_Instance.Value;
			}
		}

		/// <summary>
		/// Instance of the Auth0Handler singleton implementation
		/// </summary>
		public static Auth0Handler Instance
		{
			get { return m_Instance; }
		}

		private static Auth0Handler LoadAuth0Handler()
		{
			var auth0Handler = new Auth0Handler(LauncherLoggerFactory.GetLogger<Auth0Handler>());
			auth0Handler.SetupAuth0();

			return auth0Handler;
		}

		// Called if the refresh token is invalid and a new login is required
		public static Action<Auth0ErrorType> OnRefreshTokenInvalid;
		// Called if the access token is still valid
		public static Action OnAccessTokenValid;
		// Called when the refresh token has been refreshed
		public static Action OnRefreshTokenRefreshed;
		// Called if anything fails during the refresh token check (null checks, internal errors, etc)
		public static Action<Auth0ErrorType> OnAccessTokenCheckFailed;
		
		#endregion

		#region Methods
		
		private void SetupAuth0()
		{
			var auth0Domain = ConfigurationManager.AppSettings["Auth0Domain"];
			var auth0ClientId = ConfigurationManager.AppSettings["Auth0ClientID"];
			var auth0Audience = ConfigurationManager.AppSettings["Auth0Audience"];

			m_Auth0WebBrowser = new LauncherWebViewBrowser();

			// The offline_access scope asks Auth0 to issue a refresh token, which
			// RequestRefreshToken later depends on.
			m_Auth0Client = new Auth0Client(
				new Auth0ClientOptions()
				{
					Domain = auth0Domain,
					ClientId = auth0ClientId,
					Scope = "openid profile email offline_access",
					Browser = m_Auth0WebBrowser
				}
			);

			// Sent with login, logout and refresh requests, so the access token that comes back is
			// for the configured audience.
			m_Auth0ClientExtraParameters = new Dictionary<string, string>()
			{
				{ "audience", auth0Audience }
			};

			m_Logger.Information($"{nameof(SetupAuth0)} - Auth0Handler successfully setup");
		}
		
		/// <summary>
		/// Sends a refresh token request to Auth0's servers
		/// </summary>
		private async Task<RefreshTokenResult> RequestRefreshToken()
		{
			m_Logger.Information($"{nameof(RequestRefreshToken)} - Requesting Auth0 refresh token");

			// Sends the refresh token stored in Data.Instance. The result carries either new
			// tokens or Error and ErrorDescription.
			var result = await m_Auth0Client.RefreshTokenAsync(Data.Instance.RefreshToken, m_Auth0ClientExtraParameters);

			CloseAuth0Window();

			return result;
		}

		public Auth0Handler(ILogger logger = null)
		{
			m_Logger = logger ?? LauncherLoggerFactory.GetLogger<Auth0Handler>();
		}

		/// <summary>
		/// Sends a login request to Auth0's servers
		/// </summary>
		/// <returns>Login Result (success / failed). If failed will contain the cause of the failure in errors</returns>
		public async Task<LoginResult> RequestLogin()
		{
			m_Logger.Information($"{nameof(RequestLogin)} - Requesting Auth0 login");

			var loginResult = await m_Auth0Client.LoginAsync(m_Auth0ClientExtraParameters);

			CloseAuth0Window();

			return loginResult;
		}

		/// <summary>
		/// Sends a logout request to the local Auth0Client and closes the authorised user session.
		/// </summary>
		public async Task<BrowserResultType> RequestLogout()
		{
			m_Logger.Information($"{nameof(RequestLogout)} - Requesting Auth0 log out");

			var logoutResult = await m_Auth0Client.LogoutAsync(false, m_Auth0ClientExtraParameters);

			CloseAuth0Window();

			return logoutResult;
		}

		/// <summary>
		/// Checks if current access token has expired.
		/// </summary>
		public async Task<bool> CheckAccessTokenExpiry()
		{
			m_Logger.Information($"{nameof(CheckAccessTokenExpiry)} - Checking Access Token...");

			// Waits with no timeout, so a second caller queues until the first check, and any
			// refresh it triggers, has finished.
			await m_SemaphoreSlim.WaitAsync();

			try
			{
				if (!TokenDataExist())
				{
					m_Logger.Warning($"{nameof(CheckAccessTokenExpiry)} - Error Token data not valid");
					OnAccessTokenCheckFailed?.Invoke(Auth0ErrorType.Error);
					return false;
				}
				// The stored expiry is the UTC string written by RefreshAccessToken. If it is
				// still in the future, no network call is made.
				if (DateTimeHelper.TryParseDateTime(Data.Instance.AccessTokenExpiry).ToUniversalTime() > DateTime.UtcNow)
				{
					m_Logger.Information($"{nameof(CheckAccessTokenExpiry)} - OnAccessTokenValid");
					OnAccessTokenValid?.Invoke();
					return true;
				}

				// Passes false because this method already holds the semaphore. SemaphoreSlim is
				// not re-entrant, so a second wait with a count of one would never complete.
				return await RefreshAccessToken(false);
			}
			catch (Exception error)
			{
				m_Logger.Error($"{nameof(CheckAccessTokenExpiry)} - Error checking the AccessToken expiry : {error}");
				OnAccessTokenCheckFailed?.Invoke(Auth0ErrorType.Error);
			}
			finally
			{
				m_SemaphoreSlim.Release();
			}

			return false;
		}

		/// <summary>
		/// Refresh the access token.
		/// </summary>
		/// <param name="wait">Does not wait for a lock if false, otherwise if true it will try to acquire a lock.</param>
		/// <returns>true if request succeeded, otherwise false</returns>
		public async Task<bool> RefreshAccessToken(bool wait)
		{
			// A caller passing true takes the lock here. False is for a caller that already holds
			// it, as CheckAccessTokenExpiry does.
			if (wait)
			{
				await m_SemaphoreSlim.WaitAsync();
			}

			try
			{
				m_Logger.Information($"{nameof(CheckAccessTokenExpiry)} - Refreshing token...");

				var refreshResult = await RequestRefreshToken();

				if (!refreshResult.IsError)
				{
					m_Logger.Information($"{nameof(CheckAccessTokenExpiry)} - Token refreshed successfully. " +
														$"New expiry time: {refreshResult.AccessTokenExpiration.ToUniversalTime()} UTC");

					// Tokens are stored before the claims are checked. The expiry is saved as a
					// UTC string, which CheckAccessTokenExpiry later parses back.
					Data.Instance.SetTokenData(refreshResult.AccessToken, refreshResult.AccessTokenExpiration.ToUniversalTime().ToString(), refreshResult.RefreshToken);

					// A new token is not enough on its own: success also needs the account and
					// licence set from its claims. Otherwise LicenceError is reported and false is
					// returned.
					var success = await Data.Instance.SetAccountAndLicenceUsingClaimsAsync(JWTHelper.GetClaimPrincipalFromAccessToken(refreshResult.AccessToken));

					if (success)
					{
						m_Logger.Information($"{nameof(CheckAccessTokenExpiry)} - OnRefreshTokenRefreshed");

						// Sign-in data is saved only after the licence check passes.
						Data.Instance.StoreSignInData();

						OnRefreshTokenRefreshed?.Invoke(); 

						return true;
					}

					m_Logger.Error($"{nameof(CheckAccessTokenExpiry)} - OnRefreshTokenInvalid LicenceError");

					OnRefreshTokenInvalid?.Invoke(Auth0ErrorType.LicenceError);
				}
				else
				{
					m_Logger.Error($"{nameof(CheckAccessTokenExpiry)} - Token refresh failed. {refreshResult.Error} - {refreshResult.ErrorDescription}");
					// Only an error string equal to "Forbidden" raises OnRefreshTokenInvalid. Any
					// other error is logged and the method returns false with no callback.
					if (refreshResult.Error == Auth0ErrorType.Forbidden.ToString())
					{
						OnRefreshTokenInvalid?.Invoke(Auth0ErrorType.Forbidden);
					}
				}
			}
			catch (Exception error)
			{
				m_Logger.Error($"{nameof(CheckAccessTokenExpiry)} - Error checking the AccessToken expiry : {error}");
				OnAccessTokenCheckFailed?.Invoke(Auth0ErrorType.Error);
			}
			finally
			{
				// Releases only what this call took. With wait false, the caller's hold stays in
				// place.
				if (wait)
				{
					m_SemaphoreSlim.Release();
				}
			}

			return false;
		}

		/// <summary>
		/// Check if token data is valid.
		/// </summary>
		private bool TokenDataExist()
		{
			// All three must be non-blank: the access token, the expiry string that
			// CheckAccessTokenExpiry parses, and the refresh token that RequestRefreshToken sends.
			if (string.IsNullOrWhiteSpace(Data.Instance.AccessToken))
				return false;
			if (string.IsNullOrWhiteSpace(Data.Instance.AccessTokenExpiry))
				return false;
			if (string.IsNullOrWhiteSpace(Data.Instance.RefreshToken))
				return false;

			return true;
		}

		/// <summary>
		/// Closes the Auth0 window if it is open/exists.
		/// </summary>
		public void CloseAuth0Window()
		{
			// Does nothing if SetupAuth0 has not yet created the browser.
			m_Auth0WebBrowser?.CloseWindow();
		}

		#endregion
	}
}
