/*
 * Describes a catalog entry as JSON: owner, localized title and description, cover, tag and
 * platform lists, preview media, free-form options, a key limit, a public flag, and a publishing
 * status with a reject reason.
 */
using System.Collections.Generic;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class Catalog : IEntity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Stub conversion: (Catalog)"c1" sets only Id; MaxKeys is 0, IsPublic is false and all
        /// references are null.
        /// </summary>
        public static explicit operator Catalog(string id)
        {
            return new Catalog { Id = id };
        }

        [JsonProperty("owner")]
        public Account Owner { get; set; }

        /// <summary>
        /// LocalizedString has an implicit conversion from string, so assigning a plain string
        /// fills only its Default value.
        /// </summary>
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
        /// Values are typed object, so after deserialization nested JSON objects and arrays arrive
        /// as Json.NET token objects rather than typed values.
        /// </summary>
        [JsonProperty("options")]
        public Dictionary<string, object> Options { get; set; }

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
