/*
 * Finds the package document of an unpacked book. It reads META-INF/container.xml under a base URI
 * through the content file provider and returns the full-path of the first rootfile entry.
 * GetMainFilePath does the XML part and can also be called on its own with an already loaded
 * container document.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Client.ContentServices.Portable.Interfaces;
using Client.EpubServices.Portable.Helpers;
using Client.EpubServices.Portable.Interfaces;

namespace Client.EpubServices.Portable.Classes
{
    public class EpubPackageFilePathExtractor : IEpubPackageFileUriExtractor
    {
        private readonly IContentFileProvider _contentFileProvider;
        public EpubPackageFilePathExtractor(IContentFileProvider contentFileProvider)
        {
            _contentFileProvider = contentFileProvider;
        }

        public async Task<string> GetPackageFileUriAsync(string baseUri)
        {
            // Path.Combine may insert backslashes, so they are turned into '/': a base of
            // "books/a" gives "books/a/META-INF/container.xml".
            string containerUri = Path.Combine(baseUri, "META-INF/container.xml").Replace('\\', '/');
            IContentFile contentFile = await _contentFileProvider.GetFileAsync(containerUri);
            using (Stream stream = await contentFile.ReadAsync())
                return GetMainFilePath(XmlUtils.LoadDocument(stream));            
        }

        public static string GetMainFilePath(XDocument containerDocument)
        {
            var manager = new XmlNamespaceManager(containerDocument.CreateReader().NameTable);
            manager.AddNamespace("cns", "urn:oasis:names:tc:opendocument:xmlns:container");
            XNamespace ns = "urn:oasis:names:tc:opendocument:xmlns:container";

            // The document needs container, rootfiles and rootfile elements in the container
            // namespace, and a full-path attribute on the rootfile; when several rootfiles are
            // listed, the first one wins.
            return containerDocument.Descendants(ns + "container").Descendants(ns + "rootfiles").Descendants(ns+"rootfile")
                .First()
                .Attribute("full-path").Value;
        }
    }
}
