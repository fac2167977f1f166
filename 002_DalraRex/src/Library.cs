/*
 * Names a library owned by an account; an explicit cast from an id string gives a stub with only
 * Id set.
 */
using Newtonsoft.Json;

namespace DalraRex
{
	public class Library : ObbetroEntity
	{
		public static explicit operator Library(string id)
		{
			return new Library
			{
				Id = id
			};
		}

		[JsonProperty("owner")]
		public Account Owner { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }
	}
}
