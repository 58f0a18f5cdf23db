/*
 * Event participant and session-length caps held in a PolicyList.
 */
namespace SyviZa.LicenceTypes.Data
{
    public class EventsPolicy
    {
        public int MaxParticipants { get; set; }
        public int MaxSessionLengthInMinutes { get; set; }
    }
}
