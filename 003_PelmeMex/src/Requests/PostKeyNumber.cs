/*
 * Bodies carrying a key number, or a device id and name for key data.
 */
using DalraRex;
using Client.REST.Interfaces;
using Newtonsoft.Json;

namespace PelmeMex.Requests
{
    public class PostKeyNumber : IRequest
    {
        [JsonProperty("keyNumber")]
        public string KeyNumber { get; set; }
    }

    public class PostKeyData : IRequest
    {
        [JsonProperty("deviceId")]
        public string DeviceId { get; set; }

        [JsonProperty("deviceName")]
        public string DeviceName { get; set; }
    }
    /// <summary>
    /// DeviceName has no JsonProperty attribute, so its JSON name comes from the serializer
    /// settings.
    /// </summary>
    public class PatchKeyData : IRequest {
        public string DeviceName { get; set; }
    }
}
