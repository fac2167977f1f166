/*
 * Immutable event data that WebJsObjectColumnizer.Columnized raises through ColumnizedCalled,
 * holding the page count and broken flag it was passed.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events
{
    public class  WebJsObjectPageColumnizedEventArgs: EventArgs
    {
        public WebJsObjectPageColumnizedEventArgs(int pageCount, bool isBroken)
        {
            PageCount = pageCount;
            IsBroken = isBroken;
        }

        public int PageCount { get; }

        public bool IsBroken { get; }
    }
}
