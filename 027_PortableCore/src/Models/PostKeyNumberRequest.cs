/*
 * Body with a single key number string under key_number.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PostKeyNumberRequest
    {
        [JsonProperty("key_number")]
        public string KeyNumber { get; set; }
    }
}
