using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    /// <summary>
    /// For zones built using this codebase, dynamically getting, saving, and loading Websites.
    /// </summary>
    [JsonObject]
    public class WebsiteInfo
    {
        /// <summary>
        /// Serialized with Newtonsoft.Json; renaming a property changes the stored JSON name.
        /// </summary>
        [JsonProperty]
        public string ID { get; set; }
        [JsonProperty]
        public string WebsiteName { get; set; }
        [JsonProperty]
        public string URL { get; set; }
    }
}
