/*
 * Describes a bookmark as a message description with no body: the base receives null for Body, and
 * the bookmark's options are kept alongside it.
 */
using DalraRex;
using System;

namespace Client.Windows.Common.Services
{
    public class BookmarkDescription : MessageDescription
    {
        public BookmarkDescription(string bookmarkId, DateTime creationDate, IMessageOptions bookmarkOptions)
            : base(bookmarkId, null, creationDate)
        {
            BookmarkOptions = bookmarkOptions;
        }
        public IMessageOptions BookmarkOptions { get; }
    }
}
