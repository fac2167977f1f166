/*
 * Holds the package's manifest, the list of items the book declares.
 */
using System.Collections.Generic;

namespace Client.EpubServices.Portable.Classes.Opf
{
    public class EpubPackage
    {
        public List<EpubManifestItem> Manifest { get; set; }
    }
}
