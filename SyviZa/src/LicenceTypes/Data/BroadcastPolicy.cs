/*
 * Broadcast limits within a PolicyList; as a class, it stays null when the licence JSON lacks it.
 */
using System;

namespace SyviZa.LicenceTypes.Data
{
    public class BroadcastPolicy
    {
        public Uri WatermarkUri { get; set; }
        public int MaxLengthInMinutes { get; set; }
        public int ShowHostNotificationInMinutes { get; set; }
        public int ShowParticipantNotificationInMinutes { get; set; }
    }
}
