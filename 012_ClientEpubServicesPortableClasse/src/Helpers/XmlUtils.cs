using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Client.EpubServices.Portable.Helpers
{
    public static class XmlUtils
    {
        /// <summary>
        /// Loads an XML document from the stream; a DOCTYPE is skipped, not fetched.
        /// </summary>
        public static XDocument LoadDocument(Stream stream)
        {
            using (XmlReader reader = XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
                return XDocument.Load(reader);
        }
    }
}
