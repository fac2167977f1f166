/*
 * Defines proxy type values, where Manual aliases Http, and proxy settings read from the same JSON
 * keys ProxyConfig uses. IsProxyEnabled is derived from the type and kept out of JSON. Equality
 * and hashing cover all five stored fields and compare strings case-sensitively.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Portable.Core.Models
{
    public enum ProxyType
    {
        None,
        Http,
        Manual = Http
    }

    public class ProxySettings
    {
        [JsonProperty("type")]
        public ProxyType Type { get; set; }

        [JsonProperty("hostname")]
        public string Host { get; set; }

        [JsonProperty("port")]
        public int Port { get; set; }

        [JsonProperty("username")]
        public string Login { get; set; }

        [JsonProperty("password")]
        public string Password { get; set; }

        /// <summary>
        /// True for Http and its alias Manual; only None disables the proxy.
        /// </summary>
        [JsonIgnore]
        public bool IsProxyEnabled => Type != ProxyType.None;

        /// <summary>
        /// Unlike ProxyConfig, the type counts here and no string comparison ignores case.
        /// </summary>
        protected bool Equals(ProxySettings other)
        {
            return Type == other.Type && string.Equals(Host, other.Host) && Port == other.Port &&
                   string.Equals(Login, other.Login) && string.Equals(Password, other.Password);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((ProxySettings)obj);
        }

        /// <summary>
        /// An instance with type None, null strings and port 0 hashes to 0.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = (int)Type;
                hashCode = (hashCode * 397) ^ (Host != null ? Host.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Port != 0 ? Port.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Login != null ? Login.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Password != null ? Password.GetHashCode() : 0);
                return hashCode;
            }
        }
    }
}
