/*
 * Comment on a post, holding author id and an optional embedded author, a data string, a numeric
 * date, and delivered and deleted flags.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models.Social
{
    public class Comment
    {
        public Comment()
        {
            // Delivered starts true, so JSON without a delivered key leaves it true rather than
            // false.
            Delivered = true;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("post_id")]
        public string PostId { get; set; }

        [JsonProperty("date")]
        public long Date { get; set; }

        [JsonProperty("author_id")]
        public string AuthorId { get; set; }

        [JsonProperty("author")]
        public User Author { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        [JsonProperty("delivered")]
        public bool Delivered { get; set; }

        [JsonProperty("deleted")]
        public bool Deleted { get; set; }
    }
}
