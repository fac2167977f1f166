/*
 * Request body carrying a single string under the code key.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class PostActivateCodeRequest
    {
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
