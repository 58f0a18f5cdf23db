using System;
using SyviZa.LicenceTypes.Data;

namespace ZenneNo
{
    /// <summary>
    /// The licence types the launcher names; LicenceInfo.LicenceType holds one of these as text.
    /// </summary>
    public enum FormalLicenceType
    {
        Corporate,
        Individual,
        Offline
    }

    /// <summary>
    /// The signed-in user's licence, from the access token's claims, with the policies that
    /// GET account gives. Stored with the sign-in data as JSON.
    /// </summary>
    public class LicenceInfo
    {
        public string ExpiryDate { get; set; }
        public string LicenceType { get; set; }
        public bool LicenceExpired { get; set; }
        public bool Suspended { get; set; }
        public bool Archived { get; set; }
        public PolicyList Policies { get; set; }

        /// <summary>
        /// An expiry date that can't be read counts as now, so the licence is then not active.
        /// </summary>
        public DateTime ExpiryAsDateTime => DateTimeHelper.TryParseDateTime(ExpiryDate);

        /// <summary>
        /// Running apps and projects and uploading lessons need an active licence: not expired,
        /// suspended or archived, and its expiry date still ahead.
        /// </summary>
        public bool IsActive => !LicenceExpired && !Suspended && !Archived && ExpiryAsDateTime.ToUniversalTime() > DateTime.UtcNow;
    }
}
