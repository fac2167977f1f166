/*
 * Describes one released application version: its owner, release date, version number and release
 * notes, read and written through Newtonsoft JSON.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalraRex
{
    public class ApplicationVersion : ObbetroEntity
    {
        /// <summary>
        /// Starting ReleaseNotes empty means a payload without releaseNotes leaves a usable empty
        /// dictionary instead of null.
        /// </summary>
        public ApplicationVersion()
        {
            ReleaseNotes = new Dictionary<string, string>();
        }

        [JsonProperty("owner")]
        public Account Owner { get; set; }

        [JsonProperty("releaseDate")]
        public DateTime ReleaseDate { get; set; }

        [JsonProperty("version")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
        public Version Version { get; set; }

        [JsonProperty("releaseNotes")]
        public Dictionary<string, string> ReleaseNotes { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }
    }
}
