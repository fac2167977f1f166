/*
 * Models an account and, for organizations, its legal and banking details as Newtonsoft JSON
 * shapes. Other entities embed an account as their owner, and the implicit string conversion lets
 * a bare id stand in for a full account.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalraRex
{
    public class OrganizationDetails
    {
        [JsonProperty("country")]
        public string Country { get; set; }
        [JsonProperty("city")]
        public string City { get; set; }
        [JsonProperty("address")]
        public string Address { get; set; }
        [JsonProperty("legalAddress")]
        public string LegalAddress { get; set; }
        [JsonProperty("inn")]
        public string INN { get; set; }
        /// <summary>
        /// Newtonsoft writes JSON names exactly as given, so this one stays KPP while most
        /// neighbours are camel case.
        /// </summary>
        [JsonProperty("KPP")]
        public string KPP { get; set; }
        [JsonProperty("bankName")]
        public string BankName { get; set; }
        [JsonProperty("bankCity")]
        public string BankCity { get; set; }
        [JsonProperty("bik")]
        public string BIK { get; set; }
        [JsonProperty("corrAccount")]
        public string CorrAccount { get; set; }
        [JsonProperty("account")]
        public string Account { get; set; }
        [JsonProperty("tel")]
        public string Tel { get; set; }
        [JsonProperty("Accountant")]
        public string Accountant { get; set; }
        [JsonProperty("Director")]
        public string Director { get; set; }
    }
    
    /// <summary>
    /// Entity equality comes from ObbetroEntity, so two accounts are equal only when both have the
    /// same non-null Id.
    /// </summary>
    public class Account : ObbetroEntity
    {
        /// <summary>
        /// Builds a stub that holds only Id, so a plain id string can be assigned wherever an
        /// Account is expected; every other property stays null or false.
        /// </summary>
        public static implicit operator Account(string id)
        {
            return new Account
            {
                Id = id
            };
        }

        [JsonProperty("owner")]
        public User User { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("admins")]
        public string[] Admins { get; set; }

        /// <summary>
        /// Holds nested option groups. With Newtonsoft, the object values arrive as primitives or
        /// as JToken containers such as JObject and JArray, so readers must check the runtime type.
        /// </summary>
        [JsonProperty("options")]
        public Dictionary<string, Dictionary<string, object>> Options { get; set; }

        [JsonProperty("isOrganization")]
        public bool IsOrganization { get; set; }

        [JsonProperty("organizationDetails")]
        public OrganizationDetails OrganizationDetails { get; set; }
    }
}
