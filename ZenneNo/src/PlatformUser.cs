namespace ZenneNo
{
    /// <summary>
    /// The signed-in user, taken from the access token's claims and stored with the sign-in data
    /// as JSON. An empty organisationName means the user belongs to no organisation.
    /// </summary>
    public class PlatformUser
    {
        public string id { get; set; }
        public string firstName { get; set; }
        public string lastName { get; set; }
        public string email { get; set; }
        public string organisationName { get; set; }
        public string photo { get; set; }

        public bool HasOrganisation => !string.IsNullOrWhiteSpace(organisationName);

        /// <summary>
        /// The first letters of the first and last names, in capitals; "Tess Teacher" gives "TT".
        /// </summary>
        public string Initials => (Initial(firstName) + Initial(lastName)).ToUpperInvariant();

        private static string Initial(string name)
        {
            return string.IsNullOrEmpty(name) ? string.Empty : name.Substring(0, 1);
        }
    }
}
