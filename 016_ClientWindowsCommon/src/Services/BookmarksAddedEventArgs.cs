/*
 * Event data pairing a content URI with the bookmark descriptions added to it; the array is stored
 * by reference, not copied.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class BookmarksAddedEventArgs : EventArgs
    {
        public BookmarksAddedEventArgs(Uri contentUri, BookmarkDescription[] bookmarks)
        {
            ContentUri = contentUri;
            Bookmarks = bookmarks;
        }

        public Uri ContentUri { get; }
        public BookmarkDescription[] Bookmarks { get; }
    }
}
