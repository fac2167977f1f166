/*
 * Registers the MvvmCross MethodBinding plugin loader as a bootstrap action.
 */
using MvvmCross.Platform.Plugins;

namespace Client.Wpf.Bootstrap
{
    public class MethodBindingPluginBootstrap
        : MvxPluginBootstrapAction<MvvmCross.Plugins.MethodBinding.PluginLoader>
    {
    }
}
