/*
 * JSON shape for requested scopes, with string arrays serialized under lowercase id, distribution
 * and storage keys.
 */
using Newtonsoft.Json;

namespace Client.Data.Portable
{
    public class OAuth2Scope
    {
        [JsonProperty("id")]
        public string[] Id { get; set; }

        [JsonProperty("distribution")]
        public string[] Distribution { get; set; }

        [JsonProperty("storage")]
        public string[] Storage { get; set; }
    }
}
