/*
 * Account shape deserialized into GetAccountResponse.Data. The owning organisation and licence are
 * nested as classes, so either one stays null when the JSON omits it.
 */
using System;

namespace SyviZa.Users.Data
{
    public struct ResponseAccount
    {
        public Guid AccountId { get; set; }
        public string Auth0Id { get; set; }
        public string Email { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public Uri ProfilePictureUrl { get; set; }
        public Uri AvatarUrl { get; set; }
        public ResponseOrganisation Organisation { get; set; }
        public ResponseLicence Licence { get; set; }
        public DateTime Created { get; set; }
        public bool Suspended { get; set; }
        public bool Archived { get; set; }
    }

    /// <summary>
    /// Licence details reuse the licence-type PolicyList, so the same policy classes appear here
    /// and in licence-type lookups.
    /// </summary>
    public class ResponseLicence
    {
        public Guid LicenceId { get; set; }
        public Guid LicenceTypeId { get; set; }
        public string LicenceTypeName { get; set; }
        public DateTime NextInvoiceDate { get; set; }
        public DateTime Created { get; set; }
        public bool Suspended { get; set; }
        public bool Archived { get; set; }
        public LicenceTypes.Data.PolicyList Policies { get; set; }
    }

    /// <summary>
    /// Organisation summary nested in an account; fields missing from the JSON keep their type
    /// defaults.
    /// </summary>
    public class ResponseOrganisation
    {
        public Guid OrganisationId { get; set; }
        public string OrganisationName { get; set; }
        public DateTime Created { get; set; }
        public bool Suspended { get; set; }
        public bool Archived { get; set; }
    }
}
