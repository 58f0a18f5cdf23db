/*
 * Licence type id and name with its policies, returned as GetLicenceTypeInfoResponse.Data.
 */
namespace SyviZa.LicenceTypes.Data
{
    public struct ResponseLicenceTypeInfo
    {
        public string LicenceId { get; set; }
        public string LicenceName { get; set; }
        public PolicyList Policies { get; set; }
    }
}
