/*
 * Json.NET record holding just a list of zone file name strings.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace ZenneNo.Shared.Archive
{
    [JsonObject]
    public class LegacyZoneInfo
    {
        [JsonProperty]
        public List<string> ZoneFileNames { get; set; }
    }
}
