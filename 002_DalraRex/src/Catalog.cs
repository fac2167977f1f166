/*
 * Models a catalog entry with a localized title and description, media lists, a key limit and
 * publishing state for Newtonsoft JSON; CodeRef wraps a single code value.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace DalraRex
{
	public class CodeRef
	{
		[JsonProperty("code")]
		public string Value { get; set; }
	}

	public class Catalog : ObbetroEntity
	{
		/// <summary>
		/// Unlike Account, this conversion is explicit, so callers must write (Catalog)id; the
		/// result holds only Id.
		/// </summary>
		public static explicit operator Catalog(string id)
		{
			return new Catalog
			{
				Id = id
			};
		}

		[JsonProperty("owner")]
		public Account Owner { get; set; }

		/// <summary>
		/// Deserialized as a map from culture keys such as en_US to text, with a fallback to the
		/// default key when it is read as a string.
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

		[JsonProperty("options")]
		public Dictionary<string, string> Options { get; set; }

		[JsonProperty("maxKeys")]
		public int MaxKeys { get; set; }

		[JsonProperty("isPublic")]
		public bool IsPublic { get; set; }

		[JsonProperty("publishingStatus")]
		public string PublishingStatus { get; set; }

		[JsonProperty("rejectReason")]
		public string RejectReason { get; set; }
	}
}
