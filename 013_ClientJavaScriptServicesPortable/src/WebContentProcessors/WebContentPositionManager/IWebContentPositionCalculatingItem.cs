/*
 * Identifies an item waiting for position calculation by a string Id.
 */
namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager
{
	public interface IWebContentPositionCalculatingItem
	{
		string Id { get; }
	}
}
