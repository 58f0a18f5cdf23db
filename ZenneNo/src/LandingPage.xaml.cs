using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using IdentityModel.OidcClient;
using IdentityModel.OidcClient.Browser;
using ZenneNo.Logger;
using ZenneNo.Utilities;
using Serilog;

namespace ZenneNo
{
    /// <summary>
    /// The sign-in page of the landing window. A signed-in user goes on to the loading page.
    /// </summary>
    public partial class LandingPage : UserControl
    {
        private readonly ILogger m_Logger;

        public LandingPage()
        {
            m_Logger = LauncherLoggerFactory.GetLogger<LandingPage>();

            InitializeComponent();

            Loaded += LandingPage_OnLoaded;
        }

        /// <summary>
        /// A stored session goes straight on when its access token is still valid or can be
        /// refreshed, and its account is set up as a sign-in sets it up (a refresh has done that
        /// already with the new token); otherwise the user signs in again.
        /// </summary>
        private async void LandingPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            string storedAccessToken = Data.Instance.AccessToken;

            if (Data.Instance.IsOnlineInstallation && Data.Instance.SignedInBefore && await Auth0Handler.Instance.CheckAccessTokenExpiry()
                && (Data.Instance.AccessToken != storedAccessToken || await SetUpAccountAsync()))
            {
                ShowLoadingPage();
            }
        }

        /// <summary>
        /// Signs in through Auth0, then sets the session up. A cancelled sign-in shows nothing; any
        /// other failure shows the popup and stays on this page.
        /// </summary>
        private async void SignInButton_OnClick(object sender, RoutedEventArgs e)
        {
            SignInButton.IsEnabled = false;

            try
            {
                LoginResult loginResult = await Auth0Handler.Instance.RequestLogin();

                if (loginResult.IsError)
                {
                    m_Logger.Error($"{nameof(SignInButton_OnClick)} - Sign in failed : {loginResult.Error} - {loginResult.ErrorDescription}");

                    if (loginResult.Error != BrowserResultType.UserCancel.ToString())
                    {
                        Data.Instance.ShowPopup("Error signing in!\nPlease try again.");
                    }
                    return;
                }

                Data.Instance.SetTokenData(loginResult.AccessToken, loginResult.AccessTokenExpiration.ToUniversalTime().ToString(), loginResult.RefreshToken);

                if (await SetUpAccountAsync())
                {
                    ShowLoadingPage();
                }
            }
            catch (Exception error)
            {
                m_Logger.Error($"{nameof(SignInButton_OnClick)} - Error signing in : {error}");
                Data.Instance.ShowPopup("Error signing in!\nPlease try again.");
            }
            finally
            {
                SignInButton.IsEnabled = true;
            }
        }

        /// <summary>
        /// Sets the account and licence up from the current access token, as
        /// Auth0Handler.RefreshAccessToken does with a refreshed token, and stores the session. A
        /// user without an active licence goes on too, to the main page's unlicensed sheet, but
        /// the session is not stored. Any other failure shows the popup and gives false.
        /// </summary>
        private async Task<bool> SetUpAccountAsync()
        {
            if (await Data.Instance.SetAccountAndLicenceUsingClaimsAsync(JWTHelper.GetClaimPrincipalFromAccessToken(Data.Instance.AccessToken)))
            {
                Data.Instance.StoreSignInData();
            }
            else if (Data.Instance.IsLicenced)
            {
                Data.Instance.ShowPopup("Your edify account couldn't be set up.\nContact support for details.");
                return false;
            }

            return true;
        }

        private void ShowLoadingPage()
        {
            (Window.GetWindow(this) as LandingWindow)?.ShowLoadingPage();
            PagesManager.Instance.ChangePage(PageType.InitLoading);
        }
    }
}
