/*
 * Groups four policy classes used by both licence-type lookups and account licences; any absent
 * one stays null.
 */
namespace SyviZa.LicenceTypes.Data
{
    public class PolicyList
    {
        public EventsPolicy Events { get; set; }
        public LessonsPolicy Lessons { get; set; }
        public BroadcastPolicy Broadcast { get; set; }
        public RecordingPolicy Recording { get; set; }
    }
}
