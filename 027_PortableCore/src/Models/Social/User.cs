/*
 * Social user with id, login and three name parts read from JSON.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models.Social
{
    public class User
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("login")]
        public string Login { get; set; }

        [JsonProperty("first_name")]
        public string FirstName { get; set; }

        [JsonProperty("last_name")]
        public string LastName { get; set; }

        [JsonProperty("middle_name")]
        public string MiddleName { get; set; }

        public override string ToString()
        {
            // Joins first and last name with one space, leaving out middle name and login;
            // FirstName Ann alone gives "Ann ".
            return FirstName + " " + LastName;
        }
    }
}
