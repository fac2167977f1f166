/*
 * Declares a reader that turns a book of type Epub into its list of chapters.
 */
using System.Collections.Generic;
using Client.EpubServices.Portable.Classes;

namespace Client.EpubServices.Portable.Interfaces
{
    public interface IEpubChaptersReader
    {
        IList<EpubChapter> ReadChapters(Epub book);
    }
}
