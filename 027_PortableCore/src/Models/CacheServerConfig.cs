/*
 * Cache server address, port and enable flag mapped to JSON, with an Unspecified instance of empty
 * strings and false.
 */
using Newtonsoft.Json;


namespace Portable.Core.Models
{
    public class CacheServerConfig
    {
        public static readonly CacheServerConfig Unspecified = new CacheServerConfig
        {
            Address = string.Empty,
            Port = string.Empty,
            Enable = false
        };

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("port")]
        public string Port { get; set; }

        [JsonProperty("enable")]
        public bool Enable { get; set; }

        /// <summary>
        /// Equal only when the enable flag, address and port all match, with case-sensitive string
        /// comparison where two nulls count as equal; null or a non-CacheServerConfig gives false.
        /// </summary>
        public override bool Equals(object obj)
        {
            var casted = obj as CacheServerConfig;

            if (casted == null)
                return false;

            return Enable == casted.Enable && string.Equals(Address, casted.Address) &&
                   string.Equals(Port, casted.Port);
        }
    }
}
