/*
 * Json.NET record describing one media item: ID, file name, paths and display text. Its FileType
 * is free text, not the FileTypes enum, so nothing checks its values.
 */
using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    [JsonObject]
    public class MediaInfo
    {
        [JsonProperty]
        public string ID { get; set; }

        [JsonProperty]
        public string FileName { get; set; }

        [JsonProperty]
        public string FileType { get; set; }

        [JsonProperty]
        public bool IsEnvironment { get; set; }

        [JsonProperty]
        public string LocalFilePath { get; set; }

        [JsonProperty]
        public string Description { get; set; }

        [JsonProperty]
        public string DisplayName { get; set; }
    }
}
