/*
 * Reads one bundle file's properties at construction and exposes its name, title and size; the
 * file data itself is opened only through GetStream.
 */
using System.IO;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.Bundles;

namespace Pelteno.ContainerManager.Structures
{
    /// <summary>
    /// One file of a bundle with its properties "size" and "title".
    /// </summary>
    public class BundleFile
    {
        private readonly Bundle _bundle;

        public BundleFile(Bundle bundle, string name)
        {
            _bundle = bundle;
            Name = name;
            var properties = new MemAttributeSet();
            bundle.getFileProperties(name, properties);
            Title = properties.getStringAttribute("title");
            var size = properties.getAttribute("size");
            // Only a long counts; the raw packager returns strings, so a "size" of "5" falls
            // through to measuring the stream.
            if (size is long)
            {
                Size = (long)size;
            }
            else
            {
                // Without a usable size the file is opened and decoded once just to read its
                // length.
                using (var stream = GetStream())
                    Size = stream.Length;
            }
        }

        public string Name { get; private set; }

        public string Title { get; private set; }

        public long Size { get; private set; }

        public Stream GetStream()
        {
            return _bundle.getFile(Name);
        }
    }
}
