/*
 * Envelope for account settings calls: Data holds the settings when present, next to a success
 * flag, a message and field validation errors.
 */
using SyviZa.Data;

namespace SyviZa.AccountSettings.Data {
    public struct AccountSettingsResponse {
        public Data.ResponseDtos.ResponseAccountSettings? Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
