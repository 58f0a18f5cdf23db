/*
 * Licence-type lookup envelope; Data stays null when the JSON body carries no data field.
 */
using SyviZa.Data;

namespace SyviZa.LicenceTypes.Data
{
    public struct GetLicenceTypeInfoResponse
    {
        public ResponseLicenceTypeInfo? Data { get; set; }
        public bool Success { get; set; }
        public string Message { get; set; }
        public ValidationError[] Errors { get; set; }
    }
}
