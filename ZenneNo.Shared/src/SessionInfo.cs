using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenneNo.Shared
{
    /// <summary>
    /// Describes a lesson: who owns it, how it is shared and the files it lists. Stored as the
    /// SessionInfo part of a session file's JSON.
    /// </summary>
    [JsonObject]
    public class SessionInfo
    {
        [JsonProperty]
        public string ID { get; set; }
        [JsonProperty]
        public string OwnerID { get; set; }
        [JsonProperty]
        public string Title { get; set; }
        [JsonProperty]
        public string Description { get; set; }
        /// <summary>
        /// Empty until the lesson has been uploaded and given a share id.
        /// </summary>
        [JsonProperty]
        public string ShareID { get; set; }
        [JsonProperty]
        public string CreationDate { get; set; }
        [JsonProperty]
        public bool IsPublic { get; set; }
        [JsonProperty]
        public LessonShareScope ShareScope { get; set; }
        [JsonProperty]
        public List<string> Tags { get; set; }
        [JsonProperty]
        public List<SessionFile> Attachments { get; set; }
        [JsonProperty]
        public List<SessionFile> Screenshots { get; set; }
    }
}
