/*
 * Models licensing records: an Item granted from a catalog, SoftwareKey records bound to devices,
 * and a Lease that ties an owner, user, item, catalog and library to a key limit, dates and
 * license parameters. All are Newtonsoft JSON shapes whose equality comes from their id, and Item
 * and SoftwareKey can be stubbed from an id by an explicit cast.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DalraRex
{
	public class Item : ObbetroEntity
	{
		public static explicit operator Item(string id)
		{
			return new Item
			{
				Id = id
			};
		}

		[JsonProperty("creator")]
		public Account Creator { get; set; }

		[JsonProperty("owner")]
		public Account Owner { get; set; }

		[JsonProperty("catalog")]
		public Catalog Catalog { get; set; }

		/// <summary>
		/// The JSON field fund is read into a Library object.
		/// </summary>
		[JsonProperty("fund")]
		public Library fund { get; set; }

		[JsonProperty("creationDate")]
		public DateTime CreationDate { get; set; }

		[JsonProperty("expirationDate")]
		public DateTime ExpirationDate { get; set; }
	}

	public class SoftwareKey : ObbetroEntity
	{
		public static explicit operator SoftwareKey(string id)
		{
			return new SoftwareKey
			{
				Id = id
			};
		}

		[JsonProperty("number")]
		public string Number { get; set; }

		[JsonProperty("deviceName")]
		public string DeviceName { get; set; }

		[JsonProperty("deviceId")]
		public string DeviceId { get; set; }

		[JsonProperty("publicKey")]
		public string PublicKey { get; set; }

		[JsonProperty("user")]
		public User User { get; set; }

		[JsonProperty("body")]
		public string Body { get; set; }
	}

	public class Lease : ObbetroEntity
	{
		[JsonProperty("owner")]
		public Account Owner { get; set; }

		[JsonProperty("sn")]
		public int Sn { get; set; }

		[JsonProperty("item")]
		public Item Item { get; set; }

		[JsonProperty("user")]
		public User User { get; set; }

		[JsonProperty("catalog")]
		public Catalog Catalog { get; set; }

		[JsonProperty("library")]
		public Library Library { get; set; }

		[JsonProperty("keys")]
		public SoftwareKey[] Keys { get; set; }

		[JsonProperty("maxKeys")]
		public int MaxKeys { get; set; }

		[JsonProperty("creationDate")]
		public DateTime CreationDate { get; set; }

		[JsonProperty("beginDate")]
		public DateTime BeginDate { get; set; }

		/// <summary>
		/// Nullable, so a JSON null leaves null here, whereas the non-nullable dates in this type
		/// reject a JSON null during deserialization.
		/// </summary>
		[JsonProperty("expirationDate")]
		public DateTime? ExpirationDate { get; set; }

		[JsonProperty("isActive")]
		public bool IsActive { get; set; }

        [JsonProperty("available_offline")]
        public bool AvailableOffline { get; set; }

        [JsonProperty("licenseParams")]
        public LicenseParam[] LicenseParams { get; set; }

    }

  /// <summary>
  /// Holds one named license parameter whose Value stays a raw JToken, so any JSON shape is
  /// accepted and callers convert it themselves.
  /// </summary>
  public class LicenseParam : ObbetroEntity
  {
    public const string ListTypeKey = "list";

    public const string PagesForPrintingKey = "pagesForPrinting";

    [JsonProperty("name")]
    public string Name { get; set; }

    [JsonProperty("type")]
    public string Type { get; set; }

    [JsonProperty("Value")]
    public JToken Value { get; set; }
  }
}
