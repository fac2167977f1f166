/*
 * Embeds a Chromium browser set up for local file content and turns touch input into mouse events
 * and page scrolling. Touch down, move and up become a left-button press, move and release sent to
 * the browser host, and manipulation deltas scroll the page through script. Drag operations are
 * accepted only for HTML data offered as a move.
 */
using System.Windows;
using System.Windows.Input;
using CefSharp.Wpf;

namespace Client.Wpf.View
{
    class ChromiumWebBrowserTouch : ChromiumWebBrowser
    {
        public ChromiumWebBrowserTouch()
            : base()
        {
            // https://github.com/cefsharp/CefSharp/issues/397
            BrowserSettings.WebSecurity = CefSharp.CefState.Disabled;

            // http://magpcss.org/ceforum/viewtopic.php?f=6&t=12509
            BrowserSettings.UniversalAccessFromFileUrls = CefSharp.CefState.Enabled;

            // to support absolute path in DefaultUrl
            BrowserSettings.FileAccessFromFileUrls = CefSharp.CefState.Enabled;

            // to support russian letters in HTML
            BrowserSettings.DefaultEncoding = "UTF-8";

            ConsoleMessage += ChromiumWebBrowserTouch_ConsoleMessage;
            this.AllowDrop = true;
        }

        void ChromiumWebBrowserTouch_ConsoleMessage(object sender, CefSharp.ConsoleMessageEventArgs e)
        {
        }

        protected override void OnDragEnter(DragEventArgs e)
        {
            base.OnDragEnter(e);

            // Accepted only when the data carries HTML and the source allows exactly Move, not a
            // combination of effects; anything else shows the no-drop cursor.
            if (e.Data.GetDataPresent(DataFormats.Html) && e.AllowedEffects == DragDropEffects.Move)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            // Same test as OnDragEnter, repeated because the effect has to be set again on every
            // drag-over event.
            if (e.Data.GetDataPresent(DataFormats.Html) && e.AllowedEffects == DragDropEffects.Move)
            {
                e.Effects = DragDropEffects.Move;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
        }

        protected override void OnManipulationDelta(ManipulationDeltaEventArgs e)
        {
            // Base handling is skipped and the vertical translation is negated: moving the finger
            // up 30 pixels gives Translation.Y of -30 and runs scrollBy(0, 30), so the page
            // follows the finger.
            this.ExecuteScriptAsync(string.Format("window.scrollBy(0, {0})", -e.DeltaManipulation.Translation.Y));
        }

        protected override void OnManipulationStarting(ManipulationStartingEventArgs e)
        {
            // Making the browser its own container reports deltas in its own coordinates, and
            // marking the event handled ends its routing here.
            e.ManipulationContainer = this;
            e.Handled = true;
        }

        protected override void OnTouchDown(TouchEventArgs e)
        {
            base.OnTouchDown(e);

            if (!e.Handled)
            {
                // Touch positions are truncated to whole pixels and sent as a single-click
                // left-button press, after focusing the control so the page can take keyboard
                // input.
                var point = e.GetTouchPoint(this);
                var position = point.Position;
                var browser = this.GetBrowser();
                if (browser != null)
                {
                    this.Focus();
                    browser.GetHost().SendMouseClickEvent((int)position.X, (int)position.Y, CefSharp.MouseButtonType.Left, false, 1, CefSharp.CefEventFlags.LeftMouseButton);
                }
            }
        }

        protected override void OnTouchUp(TouchEventArgs e)
        {
            base.OnTouchUp(e);

            if (!e.Handled)
            {
                var point = e.GetTouchPoint(this);
                var position = point.Position;
                var browser = this.GetBrowser();
                if (browser != null)
                {
                    // A press with mouseUp true releases the press that OnTouchDown started.
                    browser.GetHost().SendMouseClickEvent((int)position.X, (int)position.Y, CefSharp.MouseButtonType.Left, true, 1, CefSharp.CefEventFlags.LeftMouseButton);
                }
            }
        }

        protected override void OnTouchMove(TouchEventArgs e)
        {
            base.OnTouchMove(e);

            if (!e.Handled)
            {
                var point = e.GetTouchPoint(this);
                var position = point.Position;
                var browser = this.GetBrowser();
                if (browser != null)
                {
                    // Moves carry the left-button flag, so the page sees finger movement as a drag
                    // with the button held, for example to select text.
                    browser.GetHost().SendMouseMoveEvent((int)position.X, (int)position.Y, false, CefSharp.CefEventFlags.LeftMouseButton);
                    this.Focus();
                }
            }
        }
    }
}
