/*
 * Wraps a single resource id under the JSON key "resourceId".
 */
using Newtonsoft.Json;

namespace Models.Portable
{
    public class ResourceLink
    {
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }
    }
}
