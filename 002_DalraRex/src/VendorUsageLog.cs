/*
 * Five device strings, each serialized by Json.NET under a camelCase key.
 */
using Newtonsoft.Json;

namespace DalraRex
{
    /// <summary>
    /// The device report sent to the statistics API.
    /// </summary>
    public class VendorUsageLog
    {
        /// <summary>
        /// Key casing differs from the property: OS is written as "os".
        /// </summary>
        [JsonProperty("os")]
        public string OS { get; set; }

        [JsonProperty("osVersion")]
        public string OSVersion { get; set; }

        [JsonProperty("deviceModel")]
        public string DeviceModel { get; set; }

        [JsonProperty("deviceType")]
        public string DeviceType { get; set; }

        [JsonProperty("processorType")]
        public string ProcessorType { get; set; }
    }
}
