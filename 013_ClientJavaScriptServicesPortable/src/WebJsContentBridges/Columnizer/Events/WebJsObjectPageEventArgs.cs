/*
 * Immutable page-number data that WebJsObjectColumnizer raises for page requests and for page
 * changes alike.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events
{
    public class WebJsObjectPageEventArgs: EventArgs
    {
        public WebJsObjectPageEventArgs(int pageNumber)
        {
            PageNumber = pageNumber;
        }

        public int PageNumber { get; }
    }
}
