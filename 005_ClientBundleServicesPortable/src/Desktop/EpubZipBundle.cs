/*
 * Exposes an EPUB archive as a bundle: it lists the archive's file entries and reads one entry at
 * a time fully into a rewound memory stream, closing the archive on Dispose.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Client.BundleServices.Portable.Exceptions;
using Client.BundleServices.Portable.Interfaces;
using ICSharpCode.SharpZipLib.Zip;

namespace Client.BundleServices.Classes
{
    /// <summary>
    /// An EPUB file (a ZIP) read as a bundle: its entries are the files.
    /// </summary>
    public class EpubZipBundle : IBundle
    {
        private readonly ZipFile _zip;

        public EpubZipBundle(string path)
        {
            // The archive stays open until Dispose.
            _zip = new ZipFile(path);
        }

        public IEnumerable<string> GetFiles()
        {
            return _zip.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name).ToList();
        }

        public Stream ReadFile(string path)
        {
            var entry = _zip.GetEntry(path);
            // A missing name or a folder entry throws instead of returning an empty stream.
            if (entry == null || !entry.IsFile)
                throw new ZipBundleSourceEntryNotFoundException();
            var data = new MemoryStream();
            using (var input = _zip.GetInputStream(entry))
                input.CopyTo(data);
            data.Position = 0;
            return data;
        }

        public void Dispose()
        {
            _zip.Close();
        }
    }
}
