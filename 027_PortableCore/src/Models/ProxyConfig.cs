/*
 * Proxy endpoint and credentials mapped to JSON keys, with an Unspecified instance of empty
 * strings, port 0 and type None, plus value equality and hashing.
 */
using System;
using Newtonsoft.Json;

namespace Portable.Core.Models
{
    public class ProxyConfig
    {
        public static readonly ProxyConfig Unspecified = new ProxyConfig
        {
            Hostname = string.Empty,
            UserName = string.Empty,
            Type = ProxyType.None,
            Password = string.Empty,
            Port = 0
        };

        [JsonProperty("username")]
        public string UserName { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        [JsonProperty("hostname")]
        public string Hostname { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("type")]
        public ProxyType Type { get; set; }

        /// <summary>
        /// Hostname and user name match ignoring case under the current culture, port exactly,
        /// password case-sensitively; Type is not compared, so configs differing only in type are
        /// equal.
        /// </summary>
        protected bool Equals(ProxyConfig other)
        {
            return string.Equals(Hostname, other.Hostname, StringComparison.CurrentCultureIgnoreCase) &&
                   Port == other.Port &&
                   string.Equals(UserName, other.UserName, StringComparison.CurrentCultureIgnoreCase) &&
                   string.Equals(Password, other.Password);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Requires the exact same runtime type, so a subclass instance never equals a base
            // instance.
            if (obj.GetType() != GetType()) return false;
            return Equals((ProxyConfig)obj);
        }

        /// <summary>
        /// Hashes only hostname, lower-cased to follow the case-insensitive match, and port; a null
        /// host with port 8080 gives 0*397 ^ 8080 = 8080.
        /// </summary>
        public override int GetHashCode()
        {
            // Unchecked lets the multiplication wrap on overflow instead of throwing.
            unchecked
            {
                var hashCode = (Hostname != null ? Hostname.ToLower().GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Port;
                return hashCode;
            }
        }
    }
}
