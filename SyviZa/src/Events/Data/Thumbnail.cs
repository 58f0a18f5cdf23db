/*
 * File name sent when requesting a thumbnail upload token for an event.
 */
namespace SyviZa.Events.Data {
    public struct Thumbnail {
        public string FileName { get; set; }
    }
}
