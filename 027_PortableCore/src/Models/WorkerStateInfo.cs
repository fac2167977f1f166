/*
 * Worker status snapshot: user name, entity kind, title, state and progress details.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Portable.Core.Models
{
    public class WorkerStateInfo
    {
        [JsonProperty("username")]
        public string UserName { get; set; }

        /// <summary>
        /// StringEnumConverter writes the kind as its name instead of a number and reads names
        /// back.
        /// </summary>
        [JsonProperty("kind")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DownloadEntityKind EntityKind { get; set; }
        
        [JsonProperty("title")]
        public string Title { get; set; }

        /// <summary>
        /// State is also written by name, matching kind.
        /// </summary>
        [JsonProperty("state")]
        [JsonConverter(typeof(StringEnumConverter))]
        public DownloadState State { get; set; }

        [JsonProperty("progress_info")]
        public DownloadProgressInfo ProgressInfo { get; set; }
    }
}
