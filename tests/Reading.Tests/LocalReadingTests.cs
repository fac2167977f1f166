/*
 * Drives the data provider service of a fully initialized app against real temporary files: a
 * plain file, an EPUB zip and a bundle written with the bundle writer. A local file URI asked for
 * its info either answers with the file itself or moves to an address under the container's own
 * scheme. That address, followed by a slash and an entry path, then reaches entries inside the
 * container. Info and Data look up the provider for each URI, so every address goes through the
 * same lookup.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using System.Threading.Tasks;
using Client.Windows.Common;
using Client.Windows.Common.DataProviders;
using Client.Windows.Common.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.Bundles;
using Pelteno.ContainerManager.KeySources;
using Xunit;

namespace Reading.Tests
{
    public class LocalReadingTests
    {
        /// <summary>
        /// Only a type argument for App; it has no members of its own.
        /// </summary>
        private class Start : MvxNavigatingObject, IMvxAppStart
        {
        }

        /// <summary>
        /// Static, so the app is initialized once for the class and every test shares the same
        /// service.
        /// </summary>
        private static readonly IDataProviderService Service = CreateService();

        private static IDataProviderService CreateService()
        {
            new App<Start>().Initialize();
            return Mvx.Resolve<IDataProviderService>();
        }

        private static string TempFile(string name)
        {
            // Each call makes its own uniquely named folder, so fixed names like book.epub never
            // clash; the file itself is left for the caller to create.
            var dir = Path.Combine(Path.GetTempPath(), "reading-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, name);
        }

        private static Task<ResourceResult> Info(string uri)
        {
            return Service.GetProviderForResource(new Uri(uri)).GetResourceInfo(new Uri(uri));
        }

        private static Task<ResourceResult> Data(string uri)
        {
            return Service.GetProviderForResource(new Uri(uri)).GetResourceData(new Uri(uri));
        }

        [Fact]
        public async Task LocalFileIsAnsweredWithItsTypeOrMovedToItsScheme()
        {
            var text = TempFile("notes.txt");
            File.WriteAllText(text, "hello");

            var plain = await Data(new Uri(text).AbsoluteUri);
            Assert.Equal(ResourceResultStatus.Ok, plain.Status);
            Assert.Equal("text/plain", plain.Properties["type"]);
            // Size is a long: the five bytes of hello.
            Assert.Equal(5L, plain.Properties["size"]);
            Assert.Equal(true, plain.Properties["exportable"]);
            Assert.Equal("hello", Encoding.UTF8.GetString(plain.Data));

            foreach (var kind in new[] { Tuple.Create("book.epub", "epub"), Tuple.Create("b.obbetro", "aggbundle"), Tuple.Create("b.pelteno", "azbundle") })
            {
                var path = TempFile(kind.Item1);
                File.WriteAllText(path, "x");
                var moved = await Info(new Uri(path).AbsoluteUri);
                Assert.Equal(ResourceResultStatus.Moved, moved.Status);
                Assert.Equal(kind.Item2 + "://" + path, moved.Address);
            }

            Assert.Equal(ResourceResultStatus.NotFound, (await Info(new Uri(text + ".gone").AbsoluteUri)).Status);
        }

        private static void Entry(ZipArchive zip, string name, string text)
        {
            // Disposing the writer closes the entry stream; the archive itself is only complete
            // once the outer using block disposes it.
            using (var writer = new StreamWriter(zip.CreateEntry(name).Open()))
                writer.Write(text);
        }

        [Fact]
        public async Task LocalEpubEntriesAreReadWithTheirTypes()
        {
            var path = TempFile("book.epub");
            using (var zip = new ZipArchive(File.Create(path), ZipArchiveMode.Create))
            {
                Entry(zip, "mimetype", "application/epub+zip");
                Entry(zip, "META-INF/container.xml", "<container xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\"/>");
                Entry(zip, "OEBPS/text/c1.xhtml", "<html>one</html>");
            }
            // The file URI moves to the epub address, which is then the root of the book.
            var book = (await Info(new Uri(path).AbsoluteUri)).Address;

            var root = await Info(book);
            Assert.Equal(ResourceResultStatus.Ok, root.Status);
            Assert.Equal("application/epub+zip", root.Properties["type"]);

            // Entry paths are appended to the book address with a slash, matching the zip entry
            // names.
            var chapter = await Data(book + "/OEBPS/text/c1.xhtml");
            Assert.Equal(ResourceResultStatus.Ok, chapter.Status);
            Assert.Equal("application/xhtml+xml", chapter.Properties["type"]);
            Assert.Equal("<html>one</html>", Encoding.UTF8.GetString(chapter.Data));

            Assert.Equal(ResourceResultStatus.NotFound, (await Info(book + "/OEBPS/text/c9.xhtml")).Status);
        }

        [Fact]
        public async Task LocalBundleMovesToItsMainFileAndServesEntries()
        {
            var path = TempFile("b.obbetro");
            // The bundle is written with createNew, one putFile per entry with its size and title
            // attributes, then the bundle properties, then close; it is read only after close.
            var writer = BundleFactory.GetInstance().createBundle("ZIP/NULL/JSON", true, new NullKeySource());
            writer.createNew(path);
            foreach (var name in new[] { "index.html", "img/cover.png" })
            {
                var data = Encoding.UTF8.GetBytes("data of " + name);
                var properties = new MemAttributeSet();
                properties.setAttribute("size", (long)data.Length);
                properties.setAttribute("title", "Title " + name);
                writer.putFile(name, new MemoryStream(data), properties);
            }
            var bundleProperties = new MemAttributeSet();
            // The root of the bundle is expected to move to the entry named here, the bundle
            // address plus /index.html.
            bundleProperties.setAttribute("main_file", "index.html");
            writer.setBundleProperties(bundleProperties);
            writer.close();
            var bundle = (await Info(new Uri(path).AbsoluteUri)).Address;

            var main = await Info(bundle);
            Assert.Equal(ResourceResultStatus.Moved, main.Status);
            Assert.Equal(bundle + "/index.html", main.Address);

            var page = await Data(main.Address);
            Assert.Equal(ResourceResultStatus.Ok, page.Status);
            Assert.Equal("text/html", page.Properties["type"]);
            // The title attribute given when writing comes back as a resource property.
            Assert.Equal("Title index.html", page.Properties["title"]);
            Assert.Equal("data of index.html", Encoding.UTF8.GetString(page.Data));

            var uri = new Uri(bundle + "/img/cover.png");
            // Offsets are inclusive: the entry holds data of img/cover.png, 21 bytes, and bytes 8
            // to 10 are img, so the first byte read is i.
            var range = await Service.GetProviderForResource(uri).GetResourceStreamRange(uri, 8, 10);
            Assert.Equal("image/png", range.Properties["type"]);
            Assert.Equal("bytes 8-10/21", range.Properties["Content-Range"]);
            Assert.Equal((byte)'i', (byte)range.DataStream.ReadByte());

            Assert.Equal(ResourceResultStatus.NotFound, (await Info(bundle + "/missing.html")).Status);
        }
    }
}
