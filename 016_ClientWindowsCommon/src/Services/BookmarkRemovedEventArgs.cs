/*
 * Event data naming the content by URI and the ids of bookmarks removed from it, both stored as
 * given.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class BookmarkRemovedEventArgs : EventArgs
    {
        public BookmarkRemovedEventArgs(Uri contentUri, string[] bookmarkIds)
        {
            ContentUri = contentUri;
            BookmarkIds = bookmarkIds;
        }

        public Uri ContentUri { get; }
        public string[] BookmarkIds { get; }
    }
}
