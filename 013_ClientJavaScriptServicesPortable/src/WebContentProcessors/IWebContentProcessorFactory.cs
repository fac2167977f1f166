/*
 * Declares a factory that builds a position manager from run parameters and a columnizer script
 * loader, so callers never see the concrete type.
 */
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;

namespace Client.JavaScriptServices.Portable.WebContentProcessors
{
	public interface IWebContentProcessorFactory
	{
		IWebContentPositionManager Create(WebContentPositionManagerParameters parameters, IWebColumnizerJsLoader fileLoader);
	}
}
