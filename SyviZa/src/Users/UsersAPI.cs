/*
 * Login and account client. Login wraps the email and password in a Login struct and posts it as
 * JSON to base/login without a token, so no Authorization header is sent. The reply's Data is the
 * token that GetAccount, and the other clients, take as webToken. GetAccount reads base/account
 * with that token. The async twins build the same requests.
 */
using SyviZa.Users.Data;
using System;
using System.Threading.Tasks;

namespace SyviZa.Users
{
    public class UsersAPI : BaseAPI, IUsersAPI
    {
        public UsersAPI(string publicAPIBaseURL)
            : base(publicAPIBaseURL)
        {
        }

        public LoginResponse Login(string email, string password)
        {
            var loginData = new Login { Email = email, Password = password };
            return m_WebRequests.Post<Login, LoginResponse>(GenerateWebRequestURL("login"), loginData);
        }

        public async Task<LoginResponse> LoginAsync(string email, string password)
        {
            var loginData = new Login { Email = email, Password = password };
            return await m_WebRequests.PostAsync<Login, LoginResponse>(GenerateWebRequestURL("login"), loginData);
        }

        public GetAccountResponse GetAccount(string webToken)
        {
            return m_WebRequests.Get<GetAccountResponse>(GenerateWebRequestURL("account"), webToken);
        }

        public async Task<GetAccountResponse> GetAccountAsync(string webToken)
        {
            return await m_WebRequests.GetAsync<GetAccountResponse>(GenerateWebRequestURL("account"), webToken);
        }
    }
}
