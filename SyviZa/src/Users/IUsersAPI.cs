/*
 * Contract for signing in with an email and password and for fetching the account behind a web
 * token, in blocking and async forms.
 */
using System.Threading.Tasks;
using SyviZa.Users.Data;

namespace SyviZa.Users
{
    internal interface IUsersAPI
    {
        LoginResponse Login(string email, string password);
        Task<LoginResponse> LoginAsync(string email, string password);
        GetAccountResponse GetAccount(string webToken);
        Task<GetAccountResponse> GetAccountAsync(string webToken);
    }
}
