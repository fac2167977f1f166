/*
 * Describes a stored file as JSON: resource id, name, size, owner, checksum, MIME type under the
 * key "type", path, and nested sharing and state objects.
 */
using Newtonsoft.Json;

namespace Models.Portable {
    public class File {
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }
        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("size")]
        public long Size { get; set; }
        [JsonProperty("owner")]
        public string Owner { get; set; }
        [JsonProperty("checksum")]
        public string Checksum { get; set; }
        [JsonProperty("type")]
        public string MimeType { get; set; }
        [JsonProperty("sharing")]
        public FileSharing Sharing { get; set; }
        [JsonProperty("path")]
        public string Path { get; set; }
        /// <summary>
        /// State and Sharing stay null when their JSON objects are absent, so code reading
        /// Available or ByLink must check them first.
        /// </summary>
        [JsonProperty("state")]
        public FileState State { get; set; }

        public class FileSharing {
            [JsonProperty("byLink")]
            public bool ByLink { get; set; }
        }

        public class FileState {
            [JsonProperty("available")]
            public bool Available { get; set; }
            [JsonProperty("availableBytes")]
            public long AvailableBytes { get; set; }
        }
    }
}
