/*
 * Base class for server entities, giving each a string Id and equality by that Id.
 */
using Newtonsoft.Json;

namespace DalraRex
{
	public class ObbetroEntity 
	{
		#region Properties

		[JsonProperty("id")]
		public virtual string Id { get; set; }

		#endregion

		#region Public - Methods

		public override bool Equals(object obj)
		{
			var entity = obj as ObbetroEntity;
			// Compares ordinally; a null Id on either side makes the result false, even when an
			// entity is compared with itself.
			return entity != null && Id != null && entity.Id != null && string.Equals(Id, entity.Id);
		}

		public override int GetHashCode()
		{
			return Id != null ? Id.GetHashCode() : 0;
		}

		#endregion
	}
}
