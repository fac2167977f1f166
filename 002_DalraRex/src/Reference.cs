/*
 * Holds small reference wrappers: ResourceRef and SessionRef carry ids under their JSON names, and
 * UnixTime turns a millisecond timestamp into a UTC DateTime.
 */
using System;
using Newtonsoft.Json;

namespace DalraRex
{
    public class ResourceRef
    {
        /// <summary>
        /// Lets a plain id string be passed wherever a ResourceRef is expected.
        /// </summary>
        public static implicit operator ResourceRef(string id)
        {
            return new ResourceRef
            {
                Id = id
            };
        }

        [JsonProperty("resourceId")]
        public string Id { get; set; }

        public override bool Equals(object obj)
        {
            var other = obj as ResourceRef;
            // Unlike ObbetroEntity, two refs with null Ids are equal here.
            return (other != null) && string.Equals(Id, other.Id);
        }

        public override int GetHashCode()
        {
            return Id != null ? Id.GetHashCode() : 0;
        }
    }

    public class SessionRef
    {
        [JsonProperty("sessionId")]
        public string Id { get; set; }
    }

    public class UnixTime
    {
        public static explicit operator UnixTime(long timestamp)
        {
            // Integer division drops the milliseconds, so 1500 becomes 1 second, which gives one
            // second past the Unix epoch in UTC.
            var timeStampSeconds = timestamp / 1000;
            return new UnixTime
            {
                Value = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)
                .AddSeconds(timeStampSeconds)
            };
        }

        public static implicit operator DateTime(UnixTime timestamp)
        {
            return timestamp.Value;
        }

        /// <summary>
        /// Private and marked JsonIgnore, so the value is reachable only through the DateTime
        /// conversion.
        /// </summary>
        [JsonIgnore]
        private DateTime Value { get; set; }
    }
}
