/*
 * Parses the bulk message reply: for each of create, update and delete, the messages that
 * succeeded and the per-id errors, whose error body stays raw JSON.
 */
using DalraRex;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace PelmeMex.Requests
{
    public class ChannelMessageErrorResponse {

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Kept as JObject since its shape is not mapped to a type here.
        /// </summary>
        [JsonProperty("error")]
        public JObject Error { get; set; }
    }

    public class ChannelMessageBatchResponse {

        [JsonProperty("success")]
        public ChannelMessage[] Success { get; set; }

        [JsonProperty("errors")]
        public ChannelMessageErrorResponse[] Errors { get; set; }
    }


    public class ChannelMessageBulkResponse
    {
        [JsonProperty("create")]
        public ChannelMessageBatchResponse Create { get; set; }

        [JsonProperty("update")]
        public ChannelMessageBatchResponse Update { get; set; }

        [JsonProperty("delete")]
        public ChannelMessageBatchResponse Delete { get; set; }
    }
}
