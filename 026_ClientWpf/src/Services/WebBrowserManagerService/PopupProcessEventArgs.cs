/*
 * Event data for a browser popup request: the target URL and the NavigationTarget chosen from its
 * frame name.
 */
using Client.Wpf.Navigator;

namespace Client.Wpf.Services.WebBrowserManagerService
{
    public class PopupProcessEventArgs
    {
        public PopupProcessEventArgs(string url, NavigationTarget navigationTarget)
        {
            Url = url;
            NavigationTarget = navigationTarget;
        }

        public string Url {get; private set; }

        public NavigationTarget NavigationTarget { get; private set; }
    }
}
