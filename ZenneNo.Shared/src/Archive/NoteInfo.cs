using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    /// <summary>
    /// For zones built using this codebase, dynamically getting, saving, and loading Notes.
    /// </summary>
    [JsonObject]
    public class NoteInfo
    {
        /// <summary>
        /// Serialized with Newtonsoft.Json; renaming a property changes the stored JSON name.
        /// </summary>
        [JsonProperty]
        public string ID { get; set; }
        [JsonProperty]
        public string Title { get; set; }
        [JsonProperty]
        public string Description { get; set; }
    }
}
