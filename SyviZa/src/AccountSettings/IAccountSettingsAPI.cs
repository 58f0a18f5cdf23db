/*
 * Contract for reading and updating account settings, each as a blocking and a Task-based pair
 * that share one response type. It is internal, while AccountSettingsAPI is public.
 */
using System.Threading.Tasks;
using SyviZa.AccountSettings.Data;
using SyviZa.AccountSettings.Data.RequestDtos;

namespace SyviZa.AccountSettings {
    internal interface IAccountSettingsAPI {
        AccountSettingsResponse GetAccountSettings(string webToken);
        Task<AccountSettingsResponse> GetAccountSettingsAsync(string webToken);
        AccountSettingsResponse UpdateAccountSettings(RequestAccountSettings requestDto, string webToken);
        Task<AccountSettingsResponse> UpdateAccountSettingsAsync(RequestAccountSettings requestDto, string webToken);
    }
}
