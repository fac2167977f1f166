/*
 * Describes an account record exchanged as JSON: an owning user, a display name, admin
 * identifiers, an organization flag and, for organizations, a nested block of registration,
 * banking and contact details. Each property is bound to a fixed JSON key through JsonProperty, so
 * renaming a C# property leaves the wire format unchanged, while changing a key string changes it.
 */
using ContentService.Portable.Interfaces;
using Newtonsoft.Json;

namespace Models.Portable
{
    public class Account : IEntity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Builds a stub holding only the id: (Account)"a1" yields Id "a1", with Owner, Name,
        /// Admins and OrganizationDetails null and IsOrganization false.
        /// </summary>
        public static explicit operator Account(string id)
        {
            return new Account { Id = id };
        }

        [JsonProperty("owner")]
        public User Owner { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("admins")]
        public string[] Admins { get; set; }

        [JsonProperty("isOrganization")]
        public bool IsOrganization { get; set; }

        /// <summary>
        /// Null unless the JSON carries an organizationDetails object; nothing here ties it to
        /// IsOrganization.
        /// </summary>
        [JsonProperty("organizationDetails")]
        public AccountOrganizationDetails OrganizationDetails { get; set; }

        public class AccountOrganizationDetails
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
            /// Keys in this block mix casings, such as "KPP", "Accountant" and "Director". Writing
            /// uses each key exactly as listed, while Json.NET reads names case-insensitively by
            /// default.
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
    }
}
