/*
 * Wraps the account settings endpoint: every method passes the relative path "account/settings" to
 * GenerateWebRequestURL and hands the result, with the caller's web token, to the inherited
 * m_WebRequests helper. Reads use GET and changes use PATCH. The blocking and Task-based forms
 * take the same inputs and return the same AccountSettingsResponse envelope.
 */
using System.Threading.Tasks;
using SyviZa.AccountSettings.Data;
using SyviZa.AccountSettings.Data.RequestDtos;

namespace SyviZa.AccountSettings {
    public class AccountSettingsAPI : BaseAPI, IAccountSettingsAPI {
        public AccountSettingsAPI (string publicAPIBaseURL) : base (publicAPIBaseURL) { }

        public AccountSettingsResponse GetAccountSettings (string webToken) {
            return m_WebRequests.Get<AccountSettingsResponse> (GenerateWebRequestURL ("account/settings"), webToken);
        }

        public async Task<AccountSettingsResponse> GetAccountSettingsAsync (string webToken) {
            return await m_WebRequests.GetAsync<AccountSettingsResponse> (GenerateWebRequestURL ("account/settings"), webToken);
        }

        /// <summary>
        /// The request DTO becomes the PATCH body. Its nullable members let a caller leave settings
        /// unset, while the reply uses the non-nullable response DTO.
        /// </summary>
        public AccountSettingsResponse UpdateAccountSettings (RequestAccountSettings requestDto, string webToken) {
            return m_WebRequests.Patch<RequestAccountSettings, AccountSettingsResponse> (GenerateWebRequestURL ("account/settings"), requestDto, webToken);
        }

        public async Task<AccountSettingsResponse> UpdateAccountSettingsAsync (RequestAccountSettings requestDto, string webToken) {
            return await m_WebRequests.PatchAsync<RequestAccountSettings, AccountSettingsResponse> (GenerateWebRequestURL ("account/settings"), requestDto, webToken);
        }
    }
}
