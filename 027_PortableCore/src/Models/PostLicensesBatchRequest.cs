/*
 * Batch body listing lease ids under the leases_ids key.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PostLicensesBatchRequest
    {
        [JsonProperty("leases_ids")]
        public string[] LeasesIds { get; set; }
    }
}
