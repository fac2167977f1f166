/*
 * Body for creating a chat message: text, content URI, channel id, and options typed by an
 * interface.
 */
using DalraRex;
using Newtonsoft.Json;

namespace Portable.Core.Models.Requests
{
    public class PostChatCreateMessagesRequest
    {
        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }

        [JsonProperty(PropertyName = "options")]
        [JsonConverter(typeof(MessageOptionsValueConverter))]
        public IMessageOptions Options { get; set; }

        [JsonProperty(PropertyName = "content_uri")]
        public string ContentUri { get; set; }

        [JsonProperty(PropertyName = "channel_id")]
        public string ChannelId { get; set; }
    }
}
