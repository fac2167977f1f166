/*
 * Usage-start body sending a uri and a title under lower-case keys.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PostStatUsageStartRequest
    {
        [JsonProperty("uri")]
        public string Uri { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
