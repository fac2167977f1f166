/*
 * Id, owner id, type, uri and data strings mapped to lower-case JSON keys.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models.Social
{
    public class ContentBinding
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("owner_id")]
        public string OwnerId { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }
    }
}
