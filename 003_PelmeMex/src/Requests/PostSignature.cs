/*
 * Signature request body: key number plus the license as a Base64 string.
 */
using DalraRex;
using Client.REST.Interfaces;
using Newtonsoft.Json;

namespace PelmeMex.Requests
{
    public class PostSignature : IRequest {
        [JsonProperty("keyNumber")]
        public string KeyNumber { get; set; }

        [JsonProperty("license")]
        public string LicenseBase64 { get; set; }
    }
}
