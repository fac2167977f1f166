/*
 * Creates position managers, giving each one the caller's parameters and column loader plus the
 * single bridges factory supplied when this factory was built.
 */
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events;
using Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Implementations;
using Client.JavaScriptServices.Portable.WebJsContentBridges;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;

namespace Client.JavaScriptServices.Portable.WebContentProcessors
{
    internal class WebContentProcessorFactory : IWebContentProcessorFactory
    {
        readonly IWebJsBridgesFactory _webJsBridgesFactory;

        public WebContentProcessorFactory(IWebJsBridgesFactory webJsBridgesFactory)
        {
            // Stored without a null check; every manager created later shares this same instance.
            _webJsBridgesFactory = webJsBridgesFactory;
        }

        public IWebContentPositionManager Create(WebContentPositionManagerParameters parameters,
            IWebColumnizerJsLoader fileLoader)
        {
            // A new manager is built on each call. The name is fully qualified because
            // WebContentPositionManager, written alone here, resolves to the namespace rather than
            // the class.
            return new WebContentPositionManager.Implementations.WebContentPositionManager(parameters, fileLoader, _webJsBridgesFactory);
        }
    }
}
