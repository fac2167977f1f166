/*
 * Names the object a processor exposes to page script.
 */
namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
	public interface IWebContentProcessor
	{
		string JsObjectName { get; }
	}
}
