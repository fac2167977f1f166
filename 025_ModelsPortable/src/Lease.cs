/*
 * Describes a lease as JSON: an owner account, a number under "sn", the leased catalog and user,
 * issued software keys, creation, begin and optional expiration times, and an active flag. It also
 * carries the same descriptive fields that Catalog has.
 */
using System;
using System.Collections.Generic;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class Lease : IEntity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Stub conversion: (Lease)"l1" sets only Id. The non-nullable dates stay at
        /// DateTime.MinValue, and Keys and ExpirationDate stay null.
        /// </summary>
        public static explicit operator Lease(string id)
        {
            return new Lease { Id = id };
        }

        [JsonProperty("owner")]
        public Account Owner { get; set; }

        [JsonProperty("sn")]
        public int Sn { get; set; }

        [JsonProperty("catalog")]
        public Catalog Catalog { get; set; }

        [JsonProperty("user")]
        public User User { get; set; }

        [JsonProperty("keys")]
        public List<SoftwareKey> Keys { get; set; }

        [JsonProperty("creationDate")]
        public DateTime CreationDate { get; set; }

        [JsonProperty("beginDate")]
        public DateTime BeginDate { get; set; }

        /// <summary>
        /// Unlike BeginDate, this is nullable, so a missing or null expirationDate reads as null
        /// rather than DateTime.MinValue.
        /// </summary>
        [JsonProperty("expirationDate")]
        public DateTime? ExpirationDate { get; set; }

        /// <summary>
        /// IsActive is read as sent; nothing here derives it from the dates.
        /// </summary>
        [JsonProperty("isActive")]
        public bool IsActive { get; set; }

        [JsonProperty("title")]
        public LocalizedString Title { get; set; }

        [JsonProperty("description")]
        public LocalizedString Description { get; set; }

        [JsonProperty("cover")]
        public string Cover { get; set; }

        [JsonProperty("tags")]
        public string[] Tags { get; set; }

        [JsonProperty("platformSupport")]
        public string[] PlatformSupport { get; set; }

        [JsonProperty("previewImages")]
        public string[] PreviewImages { get; set; }

        [JsonProperty("previewVideos")]
        public string[] PreviewVideos { get; set; }

        /// <summary>
        /// Values are strings here, while Catalog.Options holds objects. A JSON number converts to
        /// its text, but a nested JSON object as a value fails to deserialize.
        /// </summary>
        [JsonProperty("options")]
        public Dictionary<string, string> Options { get; set; }

        [JsonProperty("maxKeys")]
        public int MaxKeys { get; set; }

        [JsonProperty("isPublic")]
        public bool IsPublic { get; set; }

        /// <summary>
        /// Статус публикации контента
        /// </summary>
        [JsonProperty("publishingStatus")]
        public string PublishingStatus { get; set; }

        /// <summary>
        /// Причина отклонения публикации
        /// </summary>
        [JsonProperty("rejectReason")]
        public string RejectReason { get; set; }
    }
}
