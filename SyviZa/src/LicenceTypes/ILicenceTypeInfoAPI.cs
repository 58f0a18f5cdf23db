/*
 * Contract for looking up licence type information by id, taking no web token, in blocking and
 * async forms.
 */
using System.Threading.Tasks;
using SyviZa.LicenceTypes.Data;

namespace SyviZa.LicenceTypes {
    internal interface ILicenceTypeInfoAPI {
        GetLicenceTypeInfoResponse GetLicenceTypeInfo(string licenceTypeId);
        Task<GetLicenceTypeInfoResponse> GetLicenceTypeInfoAsync(string licenceTypeId);
    }
}
