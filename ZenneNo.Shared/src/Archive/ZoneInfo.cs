using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    /// <summary>
    /// For zones built using this codebase, dynamically lists zones in a collection of objects and their transforms. 
    /// </summary>
    [JsonObject]
    public class ZoneInfo
    {
        [JsonProperty]
        public string Name { get; set; }

        /// <summary>
        /// Each key maps to the objects saved under it with their transforms.
        /// </summary>
        [JsonProperty]
        public Dictionary<string, List<SessionSerializableObject>> Items { get; set; }
        [JsonProperty]
        public string ArchivePath { get; set; }
    }
}
