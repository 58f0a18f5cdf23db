/*
 * Value type, so assignments and calls pass copies of its three string fields.
 */
namespace ZenneNo.Shared
{
    public struct SessionFile
    {
        [Newtonsoft.Json.JsonProperty]
        public string Name;
        [Newtonsoft.Json.JsonProperty]
        public string Extension;
        [Newtonsoft.Json.JsonProperty]
        public string URL;
    }
}
