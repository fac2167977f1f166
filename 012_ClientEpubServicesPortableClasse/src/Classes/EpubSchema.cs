using Client.EpubServices.Portable.Classes.Navigation;
using Client.EpubServices.Portable.Classes.Opf;

namespace Client.EpubServices.Portable.Classes
{
    /// <summary>
    /// The book's package (OPF), its navigation map and the folder of the package file, against
    /// which manifest hrefs are resolved.
    /// </summary>
    public class EpubSchema
    {
        public EpubPackage Package { get; set; }
        public EpubNavigation Navigation { get; set; }
        public string ContentDirectoryUri { get; set; }
    }
}
