/*
 * Builds a columnizer from a script evaluator, a columnizer script loader and the callback object.
 */
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
	public interface IWebJsBridgesFactory
	{
		IWebContentColumnizer CreateColumnizer(IWebJsEvalutor evalutor, IWebColumnizerJsLoader loader,
			IWebJsObjectColumnizer webJsObject);
	}
}
