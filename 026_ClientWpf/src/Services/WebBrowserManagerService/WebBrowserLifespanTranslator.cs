/*
 * Turns CefSharp popup requests into PopupProcess events instead of letting the browser open its
 * own popup windows. Closing is left to default handling.
 */
using CefSharp;
using Client.Wpf.Navigator;

namespace Client.Wpf.Services.WebBrowserManagerService
{
    public class WebBrowserLifespanTranslator : ILifeSpanHandler
    {
        public event PopupProcessEventHandler PopupProcess;

        public bool OnBeforePopup(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl, string targetFrameName,
            WindowOpenDisposition targetDisposition, bool userGesture, IWindowInfo windowInfo, ref bool noJavascriptAccess, out IWebBrowser newBrowser)
        {
            // A target frame name of "_window" maps to Blank, and any other name, including an
            // empty one, maps to Self.
            OnPopupProcess(new PopupProcessEventArgs(targetUrl, (targetFrameName == "_window") ? NavigationTarget.Blank : NavigationTarget.Self));

            newBrowser = null;
            // Returning true cancels CefSharp's own popup, and newBrowser stays null because no
            // browser is created here.
            return true;
        }

        public void OnAfterCreated(IWebBrowser browserControl, IBrowser browser)
        {

        }

        public bool DoClose(IWebBrowser browserControl, IBrowser browser)
        {
            // Returning false lets the browser close through its default path.
            return false;
        }

        public void OnBeforeClose(IWebBrowser browserControl, IBrowser browser)
        {

        }

        protected virtual void OnPopupProcess(PopupProcessEventArgs e)
        {
            var handler = PopupProcess;
            handler?.Invoke(this, e);
        }
    }
}
