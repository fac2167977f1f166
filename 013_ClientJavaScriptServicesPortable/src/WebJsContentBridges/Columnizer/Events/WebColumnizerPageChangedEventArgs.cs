/*
 * Immutable event data that carries one page number, set in the constructor and read-only after
 * that.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events
{
    public class WebColumnizerPageChangedEventArgs: EventArgs
    {
        public WebColumnizerPageChangedEventArgs(int pageNumber)
        {
            PageNumber = pageNumber;
        }

        public int PageNumber { get; }
    }
}
