/*
 * Recording limits in a PolicyList; unlike the broadcast limits, it has no participant
 * notification time.
 */
using System;

namespace SyviZa.LicenceTypes.Data
{
    public class RecordingPolicy
    {
        public Uri WatermarkUri { get; set; }
        public int MaxLengthInMinutes { get; set; }
        public int ShowHostNotificationInMinutes { get; set; }
    }
}
