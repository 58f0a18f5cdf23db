/*
 * Root record of a saved session, serialized by Json.NET as one object. SessionInfo and MediaList
 * stay null unless set or present in the JSON; the other five lists start empty, so callers can
 * add to them at once.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    [JsonObject]
    public class SessionData
    {
        [JsonProperty]
        public SessionInfo SessionInfo { get; set; }
        [JsonProperty]
        public List<MediaInfo> MediaList { get; set; }
        [JsonProperty]
        public List<WebsiteInfo> WebsiteList { get; set; } = new List<WebsiteInfo>();
        [JsonProperty]
        public List<AnnotationInfo> AnnotationList { get; set; } = new List<AnnotationInfo>();
        [JsonProperty]
        public List<NoteInfo> NotesList { get; set; } = new List<NoteInfo>();
        [JsonProperty]
        public List<ZoneInfo> ZonesList { get; set; } = new List<ZoneInfo>();
        [JsonProperty]
        public List<GalleryCollection> GalleryList { get; set; } = new List<GalleryCollection>();
    }
}
