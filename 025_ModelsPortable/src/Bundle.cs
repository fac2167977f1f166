/*
 * Describes a bundle entry as JSON: a version, the owning account, resource and catalog
 * references, a service signature, and text status and error fields.
 */
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;
using System;

namespace Models.Portable
{
    public class Bundle : IEntity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Stub conversion: (Bundle)"b1" sets only Id, leaving Version, Owner, Catalog and the
        /// string fields null.
        /// </summary>
        public static explicit operator Bundle(string id)
        {
            return new Bundle { Id = id };
        }

        [JsonProperty("version")]
        public Version Version { get; set; }
        [JsonProperty("owner")]
        public Account Owner { get; set; }
        [JsonProperty("resourceId")]
        public string ResourceId { get; set; }
        [JsonProperty("catalog")]
        public Catalog Catalog { get; set; }
        [JsonProperty("serviceSignature")]
        public string ServiceSignature { get; set; }
        [JsonProperty("status")]
        public string Status { get; set; }
        [JsonProperty("error")]
        public string Error { get; set; }
    }
}
