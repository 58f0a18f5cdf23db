/*
 * Json.NET record of one gallery collection: its ID string, an ordered list of item strings, an
 * integer position and a float zoom.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    [JsonObject]
    public class GalleryCollection
    {
        [JsonProperty]
        public string CollectionID { get; set; }
        [JsonProperty]
        public List<string> GalleryItems { get; set; }
        [JsonProperty]
        public int Position { get; set; }
        [JsonProperty]
        public float Zoom { get; set; }
    }
}
