/*
 * Chat channel message body with content_uri and body keys set via PropertyName.
 */
using Newtonsoft.Json;

namespace Portable.Core.Models.Requests
{
    public class PostChatChannelMessagesRequest
    {
        [JsonProperty(PropertyName = "content_uri")]
        public string ContentUri { get; set; }

        [JsonProperty(PropertyName = "body")]
        public string Body { get; set; }
    }
}
