/*
 * Describes a message channel as JSON with a name, an archive flag and a creation time. ToString
 * returns the name, so a channel shows as its name, possibly null, wherever it is turned into
 * text.
 */
using System;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class Channel : IEntity
    {
        public static explicit operator Channel(string id)
        {
            return new Channel { Id = id };
        }
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("isArchived")]
        public bool IsArchived { get; set; }

        [JsonProperty("createdAt")]
        public DateTime CreatedAt { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
