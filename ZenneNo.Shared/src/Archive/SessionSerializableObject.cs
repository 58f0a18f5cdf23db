/*
 * Json.NET record of one placed scene object: its FileTypes kind, its transform, whether it was
 * active, and a string-to-string map of extra properties.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    [JsonObject]
    public class SessionSerializableObject
    {
        [JsonProperty]
        public FileTypes FileType { get; set; }

        [JsonProperty]
        public TransformSerializable Transform { get; set; }

        [JsonProperty]
        public bool ActiveInScene { get; set; }

        [JsonProperty]
        public Dictionary<string, string> CustomProperties { get; set; }

        /// <summary>
        /// The parameterless constructor lets Json.NET create the object before filling its
        /// properties; on its own it leaves every property at its default.
        /// </summary>
        public SessionSerializableObject() { }

        public SessionSerializableObject(FileTypes fileType, TransformSerializable trans, bool activeInScene, Dictionary<string, string> customProperties)
        {
            FileType = fileType;
            Transform = trans;
            ActiveInScene = activeInScene;
            CustomProperties = customProperties;
        }
    }
}
