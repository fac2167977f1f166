using System.IO;
using System.Linq;
using System.Text;
using BundlesLibrary.AdHoc;
using BundlesLibrary.Constants;
using Xunit;

namespace Containers.Tests
{
    public class NativeContainerTests
    {
        internal static string WriteContainer(string path, params string[] names)
        {
            using (var provider = new FileDataProvider(path, BundleOpenMode.CreateNew, BundleAccessMode.ReadWrite, BundleShareMode.None, null))
            {
                foreach (var name in names)
                {
                    var entry = provider.AppendEntry(name);
                    var data = Encoding.UTF8.GetBytes("data of " + name);
                    using (var s = provider.CreateDataEntryStream(entry, BundleAccessMode.Write))
                        s.Write(data, 0, data.Length);
                    provider.SetEntryAttributes(entry, Encoding.UTF8.GetBytes("attr of " + name));
                }
                provider.SetBundleAttrubute(BundleAttribute.Public, Encoding.UTF8.GetBytes("bundle attrs"));
            }
            return path;
        }

        [Fact]
        public void WriteReopenReadDelete()
        {
            var path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            WriteContainer(path, "a.txt", "dir/b.txt", "c.bin");

            using (var provider = new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.ReadWrite, BundleShareMode.None, null))
            {
                var entries = provider.GetEntryList();
                Assert.Equal(new[] { "a.txt", "dir/b.txt", "c.bin" }, entries.Select(e => e.Path).ToArray());
                foreach (var entry in entries)
                {
                    using (var s = provider.CreateDataEntryStream(entry, BundleAccessMode.Read))
                    {
                        var buffer = new byte[s.Length + 3];
                        Assert.Equal((int)s.Length, s.Read(buffer, 3, (int)s.Length));
                        Assert.Equal("data of " + entry.Path, Encoding.UTF8.GetString(buffer, 3, (int)s.Length));
                    }
                    Assert.Equal("attr of " + entry.Path, Encoding.UTF8.GetString(provider.GetEntryAttributes(entry)));
                }
                Assert.Equal("bundle attrs", Encoding.UTF8.GetString(provider.GetBundleAttribute(BundleAttribute.Public)));
                provider.DeleteEntry(entries[1]);
            }

            using (var provider = new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.Read, BundleShareMode.Read, null))
                Assert.Equal(new[] { "a.txt", "c.bin" }, provider.GetEntryList().Select(e => e.Path).ToArray());
        }
    }
}
