/*
 * Account profile read from JSON: id, user name, and flags for whether a password exists and
 * whether the profile is valid.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class Profile
    {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }

        [JsonProperty("user_name")]
        public string UserName { get; set; }

        [JsonProperty("has_password")]
        public bool HasPassword { get; set; }

        [JsonProperty("is_valid")]
        public bool IsValid { get; set; }
    }
}
