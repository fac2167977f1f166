/*
 * Registers this library's services with the MvvmCross IoC container, so Initialize has to run
 * before any of these interfaces is resolved.
 */
using Client.JavaScriptServices.Portable.WebContentProcessors;
using Client.JavaScriptServices.Portable.WebJsContentBridges;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Implementations;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;

namespace Client.JavaScriptServices.Portable
{
    public class Setup
    {
        public void Initialize()
        {
            MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<IWebJsBridgesFactory, WebJsBridgesFactory>();
            MvvmCross.Platform.Mvx.LazyConstructAndRegisterSingleton<IWebContentProcessorFactory, WebContentProcessorFactory>();

            // The two factories above are built once, on first resolve, and then shared. This
            // columnizer is created anew on every resolve.
            MvvmCross.Platform.Mvx.RegisterType<IWebJsObjectColumnizer>(() =>
            {
                return new WebJsObjectColumnizer();
            });
        }
    }
}
