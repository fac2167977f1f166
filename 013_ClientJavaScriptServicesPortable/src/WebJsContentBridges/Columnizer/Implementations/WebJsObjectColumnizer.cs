/*
 * Turns three plain method calls into events: RequestPage, Columnized and PageChanged each wrap
 * their arguments in event data and raise the matching event at once, on the caller's thread. No
 * state is kept between calls, so the calls may come in any order, and arguments pass through
 * unchecked. If no handler is attached, a call does nothing.
 */
using System;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Implementations
{
    internal sealed class WebJsObjectColumnizer: IWebJsObjectColumnizer
    {
        public event EventHandler<WebJsObjectPageColumnizedEventArgs> ColumnizedCalled;
        public event EventHandler<WebJsObjectPageEventArgs> PageRequestCalled;
        public event EventHandler<WebJsObjectPageEventArgs> PageChangedCalled;


        public void RequestPage(int pageNumber)
        {
            OnPageRequestCalled(new WebJsObjectPageEventArgs(pageNumber));
        }

        public void Columnized(int pageCount, bool isBroken)
        {
            OnColumnizeCalled(new WebJsObjectPageColumnizedEventArgs(pageCount, isBroken));
        }

        public void PageChanged(int pageNumber)
        {
            OnPageChangedCalled(new WebJsObjectPageEventArgs(pageNumber));
        }

        private void OnColumnizeCalled(WebJsObjectPageColumnizedEventArgs e)
        {
            // The null-conditional invoke reads the delegate only once, so a handler removed
            // between the check and the call cannot cause a NullReferenceException.
            ColumnizedCalled?.Invoke(this, e);
        }

        private void OnPageRequestCalled(WebJsObjectPageEventArgs e)
        {
            PageRequestCalled?.Invoke(this, e);
        }

        private void OnPageChangedCalled(WebJsObjectPageEventArgs e)
        {
            PageChangedCalled?.Invoke(this, e);
        }
    }
}
