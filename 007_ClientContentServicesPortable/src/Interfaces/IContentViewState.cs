using System.Collections.Generic;

namespace Client.ContentServices.Portable.Interfaces
{
	/// <summary>
	/// The saved view state of one content: values by key.
	/// </summary>
	public interface IContentViewState : IDictionary<string, object>
	{
	}
}
