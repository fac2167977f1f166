/*
 * Exercises the EPUB readers on hand-built inputs: the package path from a container file,
 * chapters from an in-memory navigation map, and media overlay clips. Readers that load files get
 * the BookFiles provider, which serves stored texts by path, so a test can change a file and read
 * it again. The chapter tests build the Epub object directly and need no files.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Client.ContentServices.Portable.Interfaces;
using Client.EpubServices.Portable.Classes;
using Client.EpubServices.Portable.Classes.Navigation;
using Client.EpubServices.Portable.Classes.Opf;
using Xunit;

namespace Reading.Tests
{
    public class EpubReadersTests
    {
        // The files of a small EPUB, by path, as a content provider hands them out.
        private class BookFiles : IContentFileProvider
        {
            /// <summary>
            /// Keys must match the exact path the reader asks for; an unknown path makes
            /// GetFileAsync throw from the dictionary indexer rather than return a missing file.
            /// </summary>
            public readonly Dictionary<string, string> Files = new Dictionary<string, string>();

            public Task<IContentFile> GetFileAsync(string uri)
            {
                // Reads the dictionary at call time, so a value replaced between reads is what the
                // next read sees.
                return Task.FromResult<IContentFile>(new TextFile(Files[uri]));
            }

            private class TextFile : IContentFile
            {
                private readonly string _text;
                public TextFile(string text) { _text = text; }
                /// <summary>
                /// Each read encodes the text as UTF-8 into a fresh stream, so a file can be opened
                /// any number of times; Dispose has nothing to release.
                /// </summary>
                public Stream Read() { return new MemoryStream(Encoding.UTF8.GetBytes(_text)); }
                public Task<Stream> ReadAsync() { return Task.FromResult(Read()); }
                public void Dispose() { }
            }
        }

        [Fact]
        public async Task PackagePathComesFromTheContainerFile()
        {
            var files = new BookFiles();
            // Two rootfiles are listed; the expected result is the first one, OEBPS/content.opf,
            // not the second.
            files.Files["book/META-INF/container.xml"] =
                "<?xml version=\"1.0\"?><container version=\"1.0\" xmlns=\"urn:oasis:names:tc:opendocument:xmlns:container\">" +
                "<rootfiles><rootfile full-path=\"OEBPS/content.opf\" media-type=\"application/oebps-package+xml\"/>" +
                "<rootfile full-path=\"OEBPS/other.opf\" media-type=\"application/oebps-package+xml\"/></rootfiles></container>";

            string path = await new EpubPackageFilePathExtractor(files).GetPackageFileUriAsync("book");

            Assert.Equal("OEBPS/content.opf", path);
        }

        /// <summary>
        /// Builds one navigation point with a single label, a content source and the given
        /// children; with no children the child list is empty rather than null.
        /// </summary>
        private static EpubNavigationPoint Point(string label, string source, params EpubNavigationPoint[] children)
        {
            return new EpubNavigationPoint
            {
                NavigationLabels = new List<EpubNavigationLabel> { new EpubNavigationLabel { Text = label } },
                Content = new EpubNavigationContent { Source = source },
                ChildNavigationPoints = new List<EpubNavigationPoint>(children)
            };
        }

        [Fact]
        public void ChaptersAreNestedAndSplitAtTheAnchor()
        {
            var book = new Epub
            {
                Schema = new EpubSchema
                {
                    Navigation = new EpubNavigation
                    {
                        NavMap = new List<EpubNavigationPoint>
                        {
                            Point("One", "text/c1.xhtml", Point("One.A", "text/c1.xhtml#a")),
                            Point("Two", "text/c2.xhtml")
                        }
                    }
                }
            };

            IList<EpubChapter> chapters = new EpubChaptersReader().ReadChapters(book);

            Assert.Equal(new[] { "One", "Two" }, new[] { chapters[0].Title, chapters[1].Title });
            Assert.Null(chapters[0].Anchor);
            EpubChapter sub = Assert.Single(chapters[0].SubChapters);
            Assert.Equal("One.A", sub.Title);
            // The source text/c1.xhtml#a is split at the # into the file name text/c1.xhtml and
            // the anchor a; a source without # leaves Anchor null, as for chapter One.
            Assert.Equal("text/c1.xhtml", sub.FileName);
            Assert.Equal("a", sub.Anchor);
            Assert.Empty(chapters[1].SubChapters);
        }

        [Fact]
        public void NoNavigationGivesNoChapters()
        {
            // With no Navigation in the schema the reader is expected to return null, not an empty
            // list.
            Assert.Null(new EpubChaptersReader().ReadChapters(new Epub { Schema = new EpubSchema() }));
        }

        [Fact]
        public async Task SmilClipsAreResolvedAgainstTheOverlayFolder()
        {
            var files = new BookFiles();
            // The second par sits inside a seq; the test expects both pars in one flat Parallel
            // list, in document order.
            files.Files["OEBPS/smil/c1.smil"] =
                "<smil xmlns=\"http://www.w3.org/ns/SMIL\" version=\"3.0\"><body>" +
                "<par id=\"p1\"><text src=\"../text/c1.xhtml#s1\"/><audio src=\"../audio/c1.mp3\" clipBegin=\"0ms\" clipEnd=\"1500.5ms\"/></par>" +
                "<seq><par id=\"p2\"><text src=\"../text/c1.xhtml#s2\"/><audio src=\"../audio/c1.mp3\" clipBegin=\"1500.5ms\" clipEnd=\"3200ms\"/></par></seq>" +
                "</body></smil>";
            // The overlay is found through the manifest: item c1 names c1-overlay as its
            // MediaOverlay, and that item's Href is read under ContentDirectoryUri, giving the key
            // OEBPS/smil/c1.smil.
            var epub = new Epub
            {
                Schema = new EpubSchema
                {
                    ContentDirectoryUri = "OEBPS",
                    Package = new EpubPackage
                    {
                        Manifest = new List<EpubManifestItem>
                        {
                            new EpubManifestItem { Id = "c1", Href = "text/c1.xhtml", MediaOverlay = "c1-overlay" },
                            new EpubManifestItem { Id = "c1-overlay", Href = "smil/c1.smil" }
                        }
                    }
                }
            };

            var smils = await new EpubSmilsReader(files).ReadSmilsAsync(epub);

            var pars = Assert.Single(smils).Value.Parallel;
            Assert.Equal(2, pars.Count);
            Assert.Equal("p2", pars[1].Id);
            // Relative sources resolve against the overlay's folder: ../text/c1.xhtml#s2 from
            // OEBPS/smil gives OEBPS/text/c1.xhtml#s2, keeping the fragment.
            Assert.Equal("OEBPS/text/c1.xhtml#s2", pars[1].TextSrc);
            Assert.Equal("OEBPS/audio/c1.mp3", pars[1].EpubAudio.Src);
            Assert.Equal(1500.5, pars[1].EpubAudio.ClipBeginMs);
            Assert.Equal(3200, pars[1].EpubAudio.ClipEndMs);
            Assert.Equal("OEBPS/smil/c1.smil", Assert.Single(smils).Key);

            // Seconds and clock values are read as milliseconds too.
            files.Files["OEBPS/smil/c1.smil"] = "<smil xmlns=\"http://www.w3.org/ns/SMIL\" version=\"3.0\"><body>" +
                "<par id=\"p1\"><text src=\"../text/c1.xhtml#s1\"/><audio src=\"../audio/c1.mp3\" clipBegin=\"1.5s\" clipEnd=\"0:00:03.2\"/></par></body></smil>";
            // The same provider is read again after the overlay text was replaced; 1.5s gives 1.5
            // × 1000 = 1500 and the clock value 0:00:03.2 gives 3.2 seconds, 3200.
            var audio = Assert.Single(Assert.Single(await new EpubSmilsReader(files).ReadSmilsAsync(epub)).Value.Parallel).EpubAudio;
            Assert.Equal(1500, audio.ClipBeginMs);
            Assert.Equal(3200, audio.ClipEndMs);
        }
    }
}
