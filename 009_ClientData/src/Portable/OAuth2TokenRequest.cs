/*
 * Token request body serialized with camelCase keys, with fields for both code and refresh-token
 * exchange; RequestToken sends a different request type.
 */
using Newtonsoft.Json;

namespace Client.Data.Portable
{
    public class OAuth2TokenRequest
    {
        [JsonProperty("clientId")]
        public string ClientId { get; set; }

        [JsonProperty("clientSecret")]
        public string ClientSecret { get; set; }

        [JsonProperty("grantType")]
        public string GrantType { get; set; }

        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("refreshToken")]
        public string RefreshToken { get; set; }
    }
}
