/*
 * Profile request body sending account id, an AccessToken, client id and secret, and the AuthStub
 * nested as an object under the auth_stub key.
 */
using DalraRex;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Portable.Core.Models
{
    public class PostProfileRequest
    {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("obbetro_token")]
        public AccessToken ObbetroToken { get; set; }

        [JsonProperty("auth_stub")]
        public AuthStub AuthorizationInfo { get; set; }

        [JsonProperty("client_secret")]
        public string ClientSecret { get; set; }

        [JsonProperty("client_id")]
        public string ClientId { get; set; }
    }
}
