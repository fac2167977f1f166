/*
 * JSON reply to authorization: account id, granted scopes, token and an expiration value, each
 * mapped to its snake_case key.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class AuthorizationResult
    {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("scope")]
        public string[] Scope { get; set; }

        [JsonProperty("token")]
        public string Token { get; set; }

        [JsonProperty("expiration_in")]
        public long ExpirationIn { get; set; }
    }
}
