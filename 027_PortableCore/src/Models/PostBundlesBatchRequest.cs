/*
 * Batch body listing catalog ids under the catalog_ids key.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PostBundlesBatchRequest
    {
        [JsonProperty("catalog_ids")]
        public string[] CatalogIds { get; set; }
    }
}
