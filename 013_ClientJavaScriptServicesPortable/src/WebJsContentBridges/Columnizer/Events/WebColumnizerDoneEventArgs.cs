/*
 * Immutable event data that carries a page count and a broken flag, both fixed in the constructor.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events
{
    public class WebColumnizerDoneEventArgs: EventArgs
    {
        public WebColumnizerDoneEventArgs(int pageCount, bool isBroken)
        {
            PageCount = pageCount;
            IsBroken = isBroken;
        }

        public int PageCount { get; }

        public bool IsBroken { get; }
    }
}
