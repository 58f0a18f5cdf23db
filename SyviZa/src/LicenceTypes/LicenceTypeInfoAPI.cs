/*
 * Fetches a licence type's policies from base/licence-types/{id}. No web token is passed, so
 * WebRequests uses its empty default and sends no Authorization header. The async method builds
 * the same URL and awaits GetAsync.
 */
using SyviZa.LicenceTypes.Data;
using System;
using System.Threading.Tasks;

namespace SyviZa.LicenceTypes
{
    public class LicenceTypeInfoAPI : BaseAPI, ILicenceTypeInfoAPI
    {
        public LicenceTypeInfoAPI(string publicAPIBaseURL)
            : base(publicAPIBaseURL) { }

        public GetLicenceTypeInfoResponse GetLicenceTypeInfo(string licenceTypeId)
        {
            return m_WebRequests.Get<GetLicenceTypeInfoResponse>(GenerateCustomURL("licence-types", licenceTypeId));
        }

        public async Task<GetLicenceTypeInfoResponse> GetLicenceTypeInfoAsync(string licenceTypeId)
        {
            return await m_WebRequests.GetAsync<GetLicenceTypeInfoResponse>(GenerateCustomURL("licence-types", licenceTypeId));
        }

        private string GenerateCustomURL(string endpointName, string licenceTypeId)
        {
            return GenerateWebRequestURL(endpointName) + "/" + licenceTypeId;
        }
    }
}
