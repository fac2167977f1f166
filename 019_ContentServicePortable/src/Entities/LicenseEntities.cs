/*
 * Storable entities for leases, licenses issued under a lease, and software keys. LeaseItem and
 * SoftwareKeyItem record the owning account, and the license item is keyed by lease and key number
 * together.
 */
using DalraRex;
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace ContentService.Portable.Entities
{
    public class LeaseItem : Lease, IEntity
    {
        public LeaseItem(string accountId)
        {
            AccountId = accountId;
        }

        public string AccountId { get; set; }

        /// <summary>
        /// Scans Keys with ordinal string comparison and stops at the first matching Number; an
        /// empty Keys array gives false.
        /// </summary>
        public bool BindedWith(string keyNumber)
        {
            foreach (var key in Keys)
                if (string.Equals(key.Number, keyNumber))
                    return true;
            return false;
        }

        [JsonIgnore]
        public bool HasKeys { get { return Keys.Length > 0; } }

        public static LeaseItem From(string accountId, Lease source)
        {
            var target = Upcast<LeaseItem>.From(source);
            // Set after the copy, overwriting whatever the JSON round trip left in AccountId.
            target.AccountId = accountId;
            return target;
        }
    }


    public class LeaseLicenseItem : IEntity
    {
        [JsonIgnore]
        public string Id { get { return MakeId(LeaseId, KeyNumber); } }

        [JsonProperty("lease_id")]
        public string LeaseId { get; set; }

        [JsonProperty("keyNumber")]
        public string KeyNumber { get; set; }

        [JsonProperty("license_ref")]
        public ResourceRef Ref { get; set; }

        /// <summary>
        /// Composite key: lease "L1" and key "K7" give "L1/K7"; static so callers can build a
        /// lookup key without an instance.
        /// </summary>
        public static string MakeId(string leaseId, string keyNumber)
        {
            return string.Format("{0}/{1}", leaseId, keyNumber);
        }
    }

    public class SoftwareKeyItem : IEntity
    {
        public SoftwareKeyItem(string accountId)
        {
            AccountId = accountId;
        }

        /// <summary>
        /// Reads Model.Number, so Model must be set before Id is used.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get { return Model.Number; } }

        [JsonProperty("sk")]
        public SoftwareKey Model { get; set; }

        public static SoftwareKeyItem From(string accountId, SoftwareKey model)
        {
            return new SoftwareKeyItem(accountId) { Model = model }; 
        }

        public string AccountId { get; set; }
    }
}
