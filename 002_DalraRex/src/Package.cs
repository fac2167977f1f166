/*
 * Models a package of catalog items tied to a library with an expiration date, and the activation
 * codes issued for a package, with the user who activated a code and when. Both are Newtonsoft
 * JSON entities compared by id and castable from an id string.
 */
using System;
using Newtonsoft.Json;

namespace DalraRex
{
	public class PackageCode : ObbetroEntity
	{
		public static explicit operator PackageCode(string id)
		{
			return new PackageCode
			{
				Id = id
			};
		}

		[JsonProperty("owner")]
		public Account Owner { get; set; }

		[JsonProperty("package")]
		public Package Package { get; set; }

		[JsonProperty("code")]
		public string Code { get; set; }

		[JsonProperty("status")]
		public string Status { get; set; }

		[JsonProperty("activatedUser")]
		public User ActivatedUser { get; set; }

		/// <summary>
		/// Non-nullable, so a payload without activationTime leaves DateTime.MinValue, and a JSON
		/// null is rejected during deserialization.
		/// </summary>
		[JsonProperty("activationTime")]
		public DateTime ActivationTime { get; set; }
	}

    public class Package : ObbetroEntity
    {
        public static explicit operator Package(string id)
        {
            return new Package
            {
                Id = id
            };
        }

        [JsonProperty("owner")]
        public Account Owner { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("group")]
        public string Group { get; set; }

        [JsonProperty("library")]
        public Library Library { get; set; }

        [JsonProperty("catalogItems")]
        public Catalog[] CatalogItems { get; set; }

        [JsonProperty("expirationDate")]
        public DateTime ExpirationDate { get; set; }
    }
}
