/*
 * Holds one chapter of the book: its title, its file, an anchor inside it, and nested subchapters.
 */
using System.Collections.Generic;

namespace Client.EpubServices.Portable.Classes
{
    public class EpubChapter
    {
        public string Title { get; set; }
        public string FileName { get; set; }
        public string Anchor { get; set; }
        public IList<EpubChapter> SubChapters { get; set; }
    }
}
