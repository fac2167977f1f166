/*
 * Saves and retrieves view state keyed by content URI.
 */
namespace Client.ContentServices.Portable.Interfaces
{
	public interface IContentViewStateStorage
	{
		void Save(string uri, IContentViewState state);

		IContentViewState Get(string uri);
	}
}
