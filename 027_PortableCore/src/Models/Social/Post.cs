/*
 * Social post carrying its author, content binding, comments and shares, with author and binding
 * present both as an id and as an optional embedded object. Date and LastUpdate are kept as the
 * longs received.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Portable.Core.Models.Social;

namespace Portable.Core.Models.Social
{
    public class Post
    {
        public Post()
        {
            // Delivered defaults to true and becomes false only when the JSON says so.
            Delivered = true;
        }

        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("date")]
        public long Date { get; set; }

        [JsonProperty("last_update")]
        public long LastUpdate { get; set; }

        [JsonProperty("author_id")]
        public string AuthorId { get; set; }

        [JsonProperty("author")]
        public User Author { get; set; }

        [JsonProperty("content_binding_id")]
        public string ContentBindingId { get; set; }

        [JsonProperty("content_binding")]
        public ContentBinding ContentBinding { get; set; }

        [JsonProperty("data")]
        public string Data { get; set; }

        /// <summary>
        /// Comments and Shares stay null when absent from the JSON; no empty lists are created.
        /// </summary>
        [JsonProperty("comments")]
        public List<Comment> Comments { get; set; }

        [JsonProperty("shares")]
        public List<PostShare> Shares { get; set; }

        [JsonProperty("delivered")]
        public bool Delivered { get; set; }
    }
}
