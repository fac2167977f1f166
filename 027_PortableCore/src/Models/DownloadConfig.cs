/*
 * Download method read from the method key; Unspecified uses Any, not the Unknown default.
 */
using Newtonsoft.Json;
using Portable.Core.Enums;

namespace Portable.Core.Models
{
    public class DownloadConfig
    {
        public static readonly DownloadConfig Unspecified = new DownloadConfig
        {
            Method = DownloadMethod.Any
        };

        [JsonProperty("method")]
        public DownloadMethod Method { get; set; }
    }
}
