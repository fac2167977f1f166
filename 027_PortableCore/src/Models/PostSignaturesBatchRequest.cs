/*
 * Batch body listing bundle ids under the bundle_ids key.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PostSignaturesBatchRequest
    {
        [JsonProperty("bundle_ids")]
        public string[] BundleIds { get; set; }
    }
}
