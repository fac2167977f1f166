/*
 * Request bodies for creating, updating and deleting chat messages in one bulk post. Create and
 * update items share their fields except that only create carries the channel id, and deletions
 * are plain id strings. The three list types derive from List<T> and implement IRequest, so each
 * serializes as a JSON array, and PostChannelMessageBulkRequest groups them under create, update
 * and delete.
 */
using DalraRex;
using Client.REST.Interfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace PelmeMex.Requests
{
    internal class PostChannelMessageCreateRequest : IRequest {

        [JsonProperty("id")]
        public string Id { get; set; }


        [JsonProperty("uri")]
        public string Uri { get; set; }


        [JsonProperty("parent")]
        public string ParentChannelMessageId { get; set; }


        [JsonProperty("body")]
        public string Body { get; set; }


        [JsonProperty("channel")]
        public string ChannelId { get; set; }


        /// <summary>
        /// Client-side timestamps are nullable; with default Newtonsoft settings a null value is
        /// written as null.
        /// </summary>
        [JsonProperty("clientCreatedAt")]
        public DateTime? ClientCreatedAt { get; set; }


        [JsonProperty("clientUpdatedAt")]
        public DateTime? ClientUpdatedAt { get; set; }


        /// <summary>
        /// Typed as an interface, so the serializer writes the properties of whatever concrete
        /// object is assigned.
        /// </summary>
        [JsonProperty("options")]
        public IMessageOptions Options { get; set; }
    }

    /// <summary>
    /// Same fields as the create body minus channel.
    /// </summary>
    internal class PostChannelMessageUpdateRequest : IRequest {

        [JsonProperty("id")]
        public string Id { get; set; }


        [JsonProperty("uri")]
        public string Uri { get; set; }


        [JsonProperty("parent")]
        public string ParentChannelMessageId { get; set; }


        [JsonProperty("body")]
        public string Body { get; set; }



        [JsonProperty("clientCreatedAt")]
        public DateTime? ClientCreatedAt { get; set; }


        [JsonProperty("clientUpdatedAt")]
        public DateTime? ClientUpdatedAt { get; set; }


        [JsonProperty("options")]
        public IMessageOptions Options { get; set; }
    }

    /// <summary>
    /// Each list type can also be filled from any enumerable through its collection constructor.
    /// </summary>
    class PostListOfChannelMessageCreateRequest : List<PostChannelMessageCreateRequest>, IRequest {
        public PostListOfChannelMessageCreateRequest() : base() { }
        public PostListOfChannelMessageCreateRequest(IEnumerable<PostChannelMessageCreateRequest> collection) : base(collection) { }
    }

    class PostListOfChannelMessageUpdateRequest : List<PostChannelMessageUpdateRequest>, IRequest {
        public PostListOfChannelMessageUpdateRequest() : base() { }
        public PostListOfChannelMessageUpdateRequest(IEnumerable<PostChannelMessageUpdateRequest> collection) : base(collection) { }
    }

    /// <summary>
    /// Deletion needs only message ids, sent as a JSON array of strings.
    /// </summary>
    class PostListOfChannelMessageDeleteRequest : List<string>, IRequest {
        public PostListOfChannelMessageDeleteRequest() : base() { }
        public PostListOfChannelMessageDeleteRequest(IEnumerable<string> collection) : base(collection) { }
    }

    class PostChannelMessageBulkRequest : IRequest
    {
        [JsonProperty("create")]
        public PostListOfChannelMessageCreateRequest Create { get; set; }

        [JsonProperty("update")]
        public PostListOfChannelMessageUpdateRequest Update { get; set; }

        [JsonProperty("delete")]
        public PostListOfChannelMessageDeleteRequest Delete { get; set; }
    }
}
