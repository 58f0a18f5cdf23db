using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    /// <summary>
    /// For zones built using this codebase, dynamically getting, saving, and loading Annotations.
    /// </summary>
    [JsonObject]
    public class AnnotationInfo
    {
        /// <summary>
        /// Serialized with Newtonsoft.Json; renaming a property changes the stored JSON name.
        /// </summary>
        [JsonProperty]
        public string ID { get; set; }
        [JsonProperty]
        public string Name { get; set; }
        [JsonProperty]
        public string Message { get; set; }
    }
}
