/*
 * Patch body carrying one flag serialized as available_offline.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PatchLeaseRequest
    {
        [JsonProperty("available_offline")]
        public bool AvaialableOffline { get; set; }
    }
}
