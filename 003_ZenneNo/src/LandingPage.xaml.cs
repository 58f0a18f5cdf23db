using System;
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
        }

        /// <summary>
        /// Signs in through Auth0, then sets the session up as Auth0Handler.RefreshAccessToken does
        /// with a refreshed token. A cancelled sign-in shows nothing; any other failure shows the
        /// popup and stays on this page.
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

                if (!await Data.Instance.SetAccountAndLicenceUsingClaimsAsync(JWTHelper.GetClaimPrincipalFromAccessToken(loginResult.AccessToken)))
                {
                    Data.Instance.ShowPopup("Your edify account or licence couldn't be set up.\nContact support for details.");
                    return;
                }

                Data.Instance.StoreSignInData();

                ShowLoadingPage();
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

        private void ShowLoadingPage()
        {
            (Window.GetWindow(this) as LandingWindow)?.ShowLoadingPage();
            PagesManager.Instance.ChangePage(PageType.InitLoading);
        }
    }
}
