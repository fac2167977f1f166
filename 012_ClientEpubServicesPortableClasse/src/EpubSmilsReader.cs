/*
 * Loads every media-overlay (SMIL) document that the package manifest refers to and returns them
 * keyed by resolved path. For each manifest item that names a media overlay, ReadSmilsAsync looks
 * up the overlay's own manifest entry, builds its path under the content directory, parses the
 * file, and passes the SMIL's directory to GetSmil. GetSmil collects each par element through
 * GetPar, which resolves text and audio src values against that directory with CombinePaths and
 * converts clip times with ConvertToMilliseconds. The only instance state is the content file
 * provider and the SMIL namespace.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Client.ContentServices.Portable.Interfaces;
using Client.EpubServices.Portable.Classes.MediaOverlay;
using Client.EpubServices.Portable.Classes.Opf;
using Client.EpubServices.Portable.Helpers;
using Client.EpubServices.Portable.Interfaces;

namespace Client.EpubServices.Portable.Classes
{
    public class EpubSmilsReader : IEpubSmilsReader
    {
        private readonly IContentFileProvider _contentFileProvider;
        private const string DirectorySeparator = "/";
        private const string RelativeBack = "..";

        private readonly XNamespace _nsSmil = "http://www.w3.org/ns/SMIL";

        public EpubSmilsReader(IContentFileProvider contentFileProvider)
        {
            _contentFileProvider = contentFileProvider;
        }

        public async Task<IDictionary<string, EpubSmil>> ReadSmilsAsync(Epub epub)
        {
            var smils = new Dictionary<string, EpubSmil>();
            foreach (EpubManifestItem manifestItem in epub.Schema.Package.Manifest)
            {
                if (manifestItem.MediaOverlay != null)
                {
                    // MediaOverlay holds the id of another manifest item, and that id must exist
                    // because Find's result is used directly.
                    string href = epub.Schema.Package.Manifest.Find(
                        x => x.Id == manifestItem.MediaOverlay).Href;
                    // For example, a content directory of "book/OEBPS" and an href of
                    // "smil/c1.smil" give "book/OEBPS/smil/c1.smil", which is also the dictionary
                    // key.
                    string path = Path.Combine(epub.Schema.ContentDirectoryUri, href).Replace('\\', '/');
                    IContentFile contentFile = await _contentFileProvider.GetFileAsync(path);
                    // This directory, not the content directory, is the base for every relative
                    // src inside the SMIL.
                    string directoryUri = PathUtils.GetDirectoryPath(path);
                    using (Stream stream = await contentFile.ReadAsync())
                    {
                        XDocument document = XmlUtils.LoadDocument(stream);
                        EpubSmil smil = GetSmil(document, directoryUri);
                        // Add throws on a repeated key, so each overlay path may be reached from
                        // only one manifest item.
                        smils.Add(path, smil);
                    }
                }
            }
            return smils;
        }

        private EpubSmil GetSmil(XDocument doc, string directoryUri)
        {
            var smil = new EpubSmil();
            smil.Parallel = new List<EpubParallel>();
            // Descendants is used rather than Elements, so par elements nested inside seq groups
            // are found too, in document order.
            XElement body = doc.Descendants(_nsSmil + "body").First();
            foreach (XElement tag in body.Descendants())
            {
                if (tag.Name == _nsSmil + "par")
                {
                    EpubParallel par = GetPar(tag, directoryUri);
                    smil.Parallel.Add(par);
                }
            }
            return smil;
        }

        /// <summary>
        /// Joins relative paths onto a base, consuming leading ".." segments by dropping that many
        /// trailing base segments. For example, base "a/b/c" with "../d/e.mp3" gives backIndex 1,
        /// base [a,b] and path [d,e.mp3], so the result is "a/b/d/e.mp3". When several paths are
        /// given, each is applied in turn onto the running result.
        /// </summary>
        private string CombinePaths(string basePath, params string[] paths)
        {
            if (paths == null)
            {
                throw new ArgumentNullException("paths");
            }
            string result = basePath.Replace('\\', '/');
            if (paths.Length != 0)
            {
                foreach (string path in paths)
                {
                    var baseParts = result.Split(new[] { DirectorySeparator }, StringSplitOptions.None);
                    string[] pathParts = path.Replace('\\', '/').Split(new[] { DirectorySeparator },
                                                                       StringSplitOptions.None);
                    int backIndex = 0;
                    for (int i = 0; i < pathParts.Length; i++)
                    {
                        if (pathParts[i] != RelativeBack)
                        {
                            backIndex = i;
                            break;
                        }
                    }
                    if (backIndex > 0)
                    {
                        // Going up further than the base allows throws: base "a" with "../../x"
                        // has backIndex 2 against one base part. Going up by exactly as many
                        // segments as the base has gives a result made of the path segments alone.
                        if (backIndex > baseParts.Length)
                        {
                            throw new ArgumentException("Invalid back index", "paths");
                        }
                        pathParts = pathParts.Skip(backIndex).ToArray();
                        baseParts = baseParts.Take(baseParts.Length - backIndex).ToArray();
                    }
                    //Concat
                    baseParts = baseParts.Concat(pathParts).ToArray();
                    result = String.Join(DirectorySeparator, baseParts);
                }
            }
            return result;
        }

        private EpubParallel GetPar(XElement tag, string directoryUri)
        {
            var par = new EpubParallel();
            XAttribute idAttribute = tag.Attribute("id");
            if (idAttribute != null)
            {
                par.Id = idAttribute.Value;
            }
            // A par needs at least one text descendant and one audio descendant. The src keeps any
            // "#fragment", because CombinePaths splits segments only on '/'.
            XElement textElement = tag.Descendants(_nsSmil + "text").First();
            string textSrc = textElement.Attribute("src").Value;
            par.TextSrc = CombinePaths(directoryUri, textSrc);
            par.EpubAudio = GetAudio(tag.Descendants(_nsSmil + "audio").First(), directoryUri);
            return par;
        }

        private EpubAudio GetAudio(XElement xElement, string directoryUri)
        {
            var audio = new EpubAudio();
            string src = xElement.Attribute("src").Value;
            audio.Src = CombinePaths(directoryUri, src);
            // Missing clip attributes become 0 ms.
            audio.ClipBeginMs = ConvertToMilliseconds(xElement.Attribute("clipBegin"));
            audio.ClipEndMs = ConvertToMilliseconds(xElement.Attribute("clipEnd"));
            return audio;
        }

        /// <summary>
        /// Parses a clock value or a timecount with an h, min, s or ms suffix (no suffix means
        /// seconds) into milliseconds, so "12.5ms" gives 12.5 and "1.5s" gives 1500; an absent
        /// attribute gives 0.
        /// </summary>
        private double ConvertToMilliseconds(XAttribute xAttribute)
        {
            if (xAttribute == null)
                return 0;

            string value = xAttribute.Value.Trim();
            // Clock values are folded in base 60 from the left: "1:02:03.5" gives (1*60+2)*60+3.5
            // = 3723.5 s, which is 3723500 ms.
            if (value.Contains(":"))
            {
                double total = 0;
                foreach (string part in value.Split(':'))
                {
                    total = total * 60 + Double.Parse(part, CultureInfo.InvariantCulture);
                }
                return total * 1000;
            }
            // "ms" is tested before "s" because "12ms" also ends with "s". Invariant culture keeps
            // '.' as the decimal mark whatever the device locale.
            if (value.EndsWith("ms", StringComparison.Ordinal))
                return Double.Parse(value.Substring(0, value.Length - 2), CultureInfo.InvariantCulture);
            if (value.EndsWith("min", StringComparison.Ordinal))
                return Double.Parse(value.Substring(0, value.Length - 3), CultureInfo.InvariantCulture) * 60000;
            if (value.EndsWith("h", StringComparison.Ordinal))
                return Double.Parse(value.Substring(0, value.Length - 1), CultureInfo.InvariantCulture) * 3600000;
            if (value.EndsWith("s", StringComparison.Ordinal))
                return Double.Parse(value.Substring(0, value.Length - 1), CultureInfo.InvariantCulture) * 1000;
            return Double.Parse(value, CultureInfo.InvariantCulture) * 1000;
        }
    }
}
