/*
 * Registers the MvvmCross FieldBinding plugin loader as a bootstrap action.
 */
using MvvmCross.Platform.Plugins;

namespace Client.Wpf.Bootstrap
{
    public class FieldBindingPluginBootstrap
        : MvxPluginBootstrapAction<MvvmCross.Plugins.FieldBinding.PluginLoader>
    {
    }
}
