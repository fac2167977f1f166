/*
 * Describes a software key as JSON: number, device name and id, a public key, the owning user and
 * a body string.
 */
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class SoftwareKey : IEntity
    {
        [JsonProperty("id")]
        public string Id { get; set; }
        [JsonProperty("number")]
        public string Number { get; set; }
        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }
        [JsonProperty("publicKey")]
        public string PublicKey { get; set; }
        [JsonProperty("user")]
        public User User { get; set; }
        [JsonProperty("body")]
        public string Body { get; set; }

        /// <summary>
        /// Stub conversion: (SoftwareKey)"k1" sets only Id, with User and all strings null.
        /// </summary>
        public static explicit operator SoftwareKey(string id)
        {
            return new SoftwareKey { Id = id };
        }
    }
}
