using Newtonsoft.Json;

namespace Portable.Core.Models.Social
{
    /// <summary>
    /// A share's id plus the post, group and user ids it refers to.
    /// </summary>
    public class PostShare
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("post_id")]
        public string PostId { get; set; }

        [JsonProperty("group_id")]
        public string GroupId { get; set; }

        [JsonProperty("user_id")]
        public string UserId { get; set; }
    }
}
