/*
 * Storable settings and lookup records: a single service-settings record, signatures keyed by
 * bundle and key number, and a session keyed by its access token.
 */
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;
using Portable.Core.Models;

namespace ContentService.Portable.Entities
{
    public class ServiceSettings : IEntity
    {
        /// <summary>
        /// Id is always this constant, so a table keyed by Id holds at most one settings record.
        /// </summary>
        public const string TypeId = "{EAFDA2EE-7AE3-4855-B8A1-683B3DFF823F}";
        public string Id { get { return TypeId; } }

        public ProxyConfig ProxyConfig { get; set; }
    
        public DownloadConfig DownloadConfig { get; set; }

        public CacheServerConfig CacheServer { get; set; }
    }

    public class SignatureItem : IEntity
    {
        [JsonIgnore]
        public string Id { get { return MakeId(BundleId, KeyNumber); } }

        [JsonProperty("key_number")]
        public string KeyNumber {get;set;}

        [JsonProperty("bundle_id")]
        public string BundleId { get; set; }

        [JsonProperty("signature_ref")]
        public ResourceRef BodyRef { get; set; }


        /// <summary>
        /// Same scheme as LeaseLicenseItem: bundle "B2" with key "K7" gives "B2/K7".
        /// </summary>
        public static string MakeId(string bundleId, string keyNumber)
        {
            return string.Format("{0}/{1}", bundleId, keyNumber);
        }
    }
        
    public class SessionContext : IEntity
    {
        public SessionContext(string token, string profileId)
        {
            AccessToken = token;
            AccountId = profileId;
        }

        public string Id { get { return AccessToken; } }
        public string ProfileId { get { return AccountId; } }

        /// <summary>
        /// The attribute lets Json.NET set these private setters when a stored session is read
        /// back.
        /// </summary>
        [JsonProperty]
        public string AccessToken { get; private set;}
        [JsonProperty]
        public string AccountId { get; private set;}
    }
}
