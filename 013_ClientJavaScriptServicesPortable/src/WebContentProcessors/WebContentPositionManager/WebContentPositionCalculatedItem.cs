/*
 * Two read-only holders each wrap an IWebContentPositionCalculatingItem: one adds a uri number, a
 * start index and a length, and the other adds a global page number. All values are fixed by the
 * constructors.
 */
using System;

namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager
{
    public class WebContentPositionCalculatingItem
    {
        public WebContentPositionCalculatingItem(IWebContentPositionCalculatingItem item, int uriNumber, int itemStartIndex, int itemLength)
        {
            // Only this holder rejects a null item, and it does so before any property is set.
            if (item == null)
            {
                throw new ArgumentNullException(nameof(item));
            }

            UriNumber = uriNumber;
            ItemStartIndex = itemStartIndex;
            ItemLength = itemLength;
            Item = item;
        }

        public int UriNumber { get; }

        public int ItemStartIndex { get; }

        public int ItemLength { get; }

        public IWebContentPositionCalculatingItem Item { get; }
    }

    public class WebContentPositionCalculatedItem
    {
        public WebContentPositionCalculatedItem(int globalPageNumber, IWebContentPositionCalculatingItem item)
        {
            GlobalPageNumber = globalPageNumber;
            Item = item;
        }
        
        public int GlobalPageNumber { get; }

        public IWebContentPositionCalculatingItem Item { get; }
    }
}
