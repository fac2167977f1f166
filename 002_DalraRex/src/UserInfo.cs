/*
 * Holds plain profile fields for a user; it is not an ObbetroEntity, so instances compare by
 * reference, not by id.
 */
using Newtonsoft.Json;

namespace DalraRex
{
    public class UserInfo
    {
        [JsonProperty("email")] public string Email { get; set; }

        [JsonProperty("firstName")] public string FirstName { get; set; }

        [JsonProperty("lastName")] public string LastName { get; set; }

        [JsonProperty("phoneNumber")] public string PhoneNumber { get; set; }

        [JsonProperty("address")] public string Address { get; set; }
    }
}
