/*
 * Checks that bundles written in two formats read back the same through two readers.
 * WriteZipBundle writes a ZIP bundle with per-file size and title attributes and a main_file
 * bundle attribute. WriteContainer, Names, Content and TempFile come from NativeContainerTests
 * through the static import. BundleFactory with BundleClient, and AggBundle with the JSON
 * packager, must each return the files in Names order, with their titles, sizes, contents and the
 * main file. BundleRequestTests checks how bundle URIs split into type, path, catalog id and file
 * path.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Client.BundleServices.Classes;
using Client.BundleServices.Portable.Exceptions;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.Bundles;
using Pelteno.ContainerManager.Helpers;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;
using Pelteno.ContainerManager.V2;
using Xunit;
using static Containers.Tests.NativeContainerTests;

namespace Containers.Tests
{
    public class BundleTests
    {
        /// <summary>
        /// A ZIP/NULL/JSON bundle (a local .pelteno file) written through 001 ZipBundle.
        /// </summary>
        private static string WriteZipBundle(string path)
        {
            var bundle = BundleFactory.GetInstance().createBundle("ZIP/NULL/JSON", true, new NullKeySource());
            bundle.createNew(path);
            foreach (var name in Names)
            {
                var data = Encoding.UTF8.GetBytes(Content(name));
                var properties = new MemAttributeSet();
                // Stored as a long because the AggBundle test compares the unpacked attribute with
                // a long, and Assert.Equal would not match a boxed int.
                properties.setAttribute("size", (long)data.Length);
                properties.setAttribute("title", "Title " + name);
                bundle.putFile(name, new MemoryStream(data), properties);
            }
            var bundleProperties = new MemAttributeSet();
            // Both BundleClient.MainFile and the AggBundle properties check read this attribute.
            bundleProperties.setAttribute("main_file", Names[0]);
            bundle.setBundleProperties(bundleProperties);
            bundle.close();
            return path;
        }

        private static MemAttributeSet Unpack(Stream stream)
        {
            var set = new MemAttributeSet();
            // Reads the whole stream at once, so the stream must report its Length.
            AttributePackagersFactory.createAttributesPackager("JSON").unpack(new BinaryReader(stream).ReadBytes((int)stream.Length), set);
            return set;
        }

        [Theory]
        [InlineData("PELTENO/NULL/JSON")]
        [InlineData("ZIP/NULL/JSON")]
        public void BundleFactoryReadsPropertiesFileListAndFiles(string configuration)
        {
            // The ZIP configuration reads a ZIP bundle; the PELTENO configuration reads a native
            // .ares container.
            var path = configuration.StartsWith("ZIP") ? WriteZipBundle(TempFile(".pelteno")) : WriteContainer(TempFile(".ares"));

            var bundle = BundleFactory.GetInstance().createBundle(configuration, true, new NullKeySource());
            bundle.load(path);
            try
            {
                Assert.Equal(Names, bundle.getFileNames().ToArray());
                var client = new BundleClient(bundle);
                Assert.Equal(Names[0], client.MainFile.Name);
                foreach (var name in Names)
                {
                    var file = client[name];
                    Assert.Equal("Title " + name, file.Title);
                    Assert.Equal(Content(name).Length, file.Size);
                    using (var reader = new StreamReader(file.GetStream()))
                        Assert.Equal(Content(name), reader.ReadToEnd());
                }
            }
            finally
            {
                // Closing in finally releases the file even when an assertion fails.
                bundle.close();
            }
        }

        [Theory]
        [InlineData(".ares")]
        [InlineData(".pelteno")]
        public void AggBundleReadsPropertiesFileListAndFiles(string extension)
        {
            var path = extension == ".pelteno" ? WriteZipBundle(TempFile(extension)) : WriteContainer(TempFile(extension));
            // When CONTAINERS_DATASET_OUT is set, the .ares sample is also copied there as
            // sample-bundle.ares, overwriting any earlier copy.
            var outDir = Environment.GetEnvironmentVariable("CONTAINERS_DATASET_OUT");
            if (extension == ".ares" && !string.IsNullOrEmpty(outDir))
                File.Copy(path, Path.Combine(outDir, "sample-bundle.ares"), true);

            using (var bundle = new AggBundle(path))
            {
                Assert.Equal(Names[0], Unpack(bundle.ReadProperties()).getStringAttribute("main_file"));
                Assert.Equal(Names, bundle.GetFiles().ToArray());
                foreach (var name in Names)
                {
                    var properties = Unpack(bundle.ReadFileProperties(name));
                    Assert.Equal((long)Content(name).Length, properties.getAttribute("size"));
                    using (var stream = bundle.ReadFile(name))
                    {
                        Assert.Equal(Content(name).Length, stream.Length);
                        Assert.Equal(Content(name), new StreamReader(stream).ReadToEnd());
                    }
                }
                // An unknown name raises PeltenoBundleSourceFileNotFoundException rather than
                // yielding an empty stream or null.
                Assert.Throws<PeltenoBundleSourceFileNotFoundException>(() => bundle.ReadFile("missing.txt"));
                Assert.Throws<PeltenoBundleSourceFileNotFoundException>(() => bundle.ReadFileProperties("missing.txt"));
            }
        }

        [Fact]
        public void LicenceIsRefused()
        {
            using (var api = new SkV2Api(new byte[32]))
                Assert.ThrowsAny<CryptographicException>(() => api.ReadMasterKey(new byte[64], new byte[64]));
            Assert.ThrowsAny<CryptographicException>(() => KeySourceFactory.createKeySource("GRD_V1").setMasterKey(new byte[32]));
        }
    }
}

namespace Containers.Tests
{
    public class BundleRequestTests
    {
        [Theory]
        [InlineData("file:///tmp/books/a b.pelteno/text/ch1.html", "AggZip", "/tmp/books/a b.pelteno", null, "text/ch1.html")]
        [InlineData("lordarel://catalog/3f2a-77/bundle/text/ch1.html?x=1", "Agg", null, "3f2a-77", "text/ch1.html")]
        public void ParsesBundleUris(string uri, string type, string path, string catalogId, string filePath)
        {
            // A file URI yields AggZip, with the path up to the .pelteno segment and the rest as
            // FilePath. A lordarel catalog URI yields Agg, with the id between catalog and bundle,
            // and its query string is dropped.
            var request = Client.BundleServices.Portable.Classes.BundleRequest.Parse(uri);
            Assert.Equal(type, request.Type.ToString());
            Assert.Equal(path, request.Path);
            Assert.Equal(catalogId, request.CatalogId);
            Assert.Equal(filePath, request.FilePath);
        }
    }
}
