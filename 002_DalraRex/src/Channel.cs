/*
 * Describes a chat channel whose owner, admins, users and groups are plain id strings, not nested
 * entities; equality comes from the shared id.
 */
using Newtonsoft.Json;

namespace DalraRex
{
    public class Channel : ObbetroEntity
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("owner")]
        public string Owner { get; set; }

        [JsonProperty("admins")]
        public string[] Admins { get; set; }

        [JsonProperty("users")]
        public string[] Users { get; set; }

        [JsonProperty("groups")]
        public string[] Groups { get; set; }

        [JsonProperty("archived")]
        public bool IsArchived { get; set; }

        /// <summary>
        /// Returns Name as it is, so a channel without a name returns null here.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }
    }
}
