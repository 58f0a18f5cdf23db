namespace ZenneNo.Shared.Data
{
    /// <summary>
    /// The claims of the access token that carry the account and its licence.
    /// </summary>
    public static class EdifyClaimTypes
    {
        public const string AccountId = "account_id";
        public const string FirstName = "given_name";
        public const string LastName = "family_name";
        public const string Email = "email";
        public const string OrganisationName = "organisation_name";
        /// <summary>
        /// The expiry date of the licence, as text.
        /// </summary>
        public const string LicenceExpiry = "licence_expiry";
        public const string LicenceType = "licence_type";
        /// <summary>
        /// "True" or "False", as are Suspended and Archived.
        /// </summary>
        public const string LicenceExpired = "licence_expired";
        public const string Suspended = "suspended";
        public const string Archived = "archived";
    }
}
