/*
 * Holds one parsed book: its authors, schema, cover file, chapter tree, and dictionaries of
 * content files and media-overlay documents keyed by string.
 */
using System.Collections.Generic;
using Client.EpubServices.Portable.Classes.MediaOverlay;

namespace Client.EpubServices.Portable.Classes
{
    public class Epub
    {
        public IList<string> Authors { get; set; }
        public EpubSchema Schema { get; set; }
        public IDictionary<string, EpubFile> ContentFiles { get; set; }
        public EpubFile CoverFile { get; set; }
        public IDictionary<string, EpubSmil> Smils { get; set; }
        public IList<EpubChapter> Chapters { get; set; } 
    }
}
