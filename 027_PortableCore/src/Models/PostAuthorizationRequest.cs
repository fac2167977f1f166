/*
 * JSON body for sign-in with account id, password, requested scopes and signature, plus an
 * AccessToken object.
 */
using DalraRex;
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    /// <summary>
    /// Sign-in body; the token field serializes under the obbetro_token key.
    /// </summary>
    public class PostAuthorizationRequest
    {
        /// <summary>
        /// Being const, this header name is never written into the JSON body.
        /// </summary>
        public const string XAccessToken = "X-Access-Token";

        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("obbetro_token")]
        public AccessToken ObbetroToken { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("scope")]
        public string[] Scope { get; set; }

        [JsonProperty("signature")]
        public string Signature { get; set; }
    }
}
