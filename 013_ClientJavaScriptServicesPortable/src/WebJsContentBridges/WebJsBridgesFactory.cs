/*
 * Builds a WebContentColumnizer from the evaluator, loader and JS object it is given, and keeps no
 * state, so one shared instance serves every caller.
 */
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Implementations;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges
{
    internal class WebJsBridgesFactory: IWebJsBridgesFactory
    {
        public IWebContentColumnizer CreateColumnizer(IWebJsEvalutor evalutor, IWebColumnizerJsLoader loader, IWebJsObjectColumnizer webJsObject)
        {
            // The constructor takes the JS object before the loader, which differs from this
            // method's parameter order.
            return new WebContentColumnizer(evalutor, webJsObject, loader);
        }
    }
}
