/*
 * Tests the native container format through FileDataProvider. WriteReopenReadDelete writes three
 * text entries with JSON attributes, reopens the file, checks order, contents and attributes,
 * deletes one entry and checks what is left. EntriesPastTheFirstTableBlockKeepTheirSlots does the
 * same with 300 entries, then deletes one and appends one. SynchronizedAsyncCallsReleaseTheLock
 * wraps a provider in DataProvider.Synchronized and samples its SyncRoot lock around async calls.
 * The internal static helpers build the sample data and the temporary paths the tests share.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using BundlesLibrary.AdHoc;
using BundlesLibrary.Constants;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.Packagers;
using Xunit;

namespace Containers.Tests
{
    public class NativeContainerTests
    {
        /// <summary>
        /// Entry paths in write order; the reopen checks expect GetEntryList to return them in this
        /// order, and index 0 is named as main_file.
        /// </summary>
        internal static readonly string[] Names = { "index.html", "css/style.css", "text/chapter1.txt" };

        /// <summary>
        /// Gives each entry a body derived from its name, so reads can be checked without keeping
        /// the written data: "css/style.css" gives "content of css/style.css".
        /// </summary>
        internal static string Content(string name)
        {
            return "content of " + name;
        }

        /// <summary>
        /// pairs alternate key and value, with keys at even indexes cast to string, so its length
        /// must be even: Json("size", 12L, "title", "x") sets size to 12 and title to "x".
        /// </summary>
        internal static byte[] Json(params object[] pairs)
        {
            var set = new MemAttributeSet();
            for (int i = 0; i < pairs.Length; i += 2)
                set.setAttribute((string)pairs[i], pairs[i + 1]);
            // Packs the set with the packager registered under "JSON" into the bytes that
            // SetEntryAttributes and SetBundleAttrubute take.
            return AttributePackagersFactory.createAttributesPackager("JSON").pack(set);
        }

        /// <summary>
        /// A native container with unencrypted (NULL) entries and JSON attributes, written by 004's DataProvider.
        /// </summary>
        internal static string WriteContainer(string path)
        {
            // CreateNew with no sharing; the tests reopen the file only after this using block has
            // disposed the provider.
            using (var provider = new FileDataProvider(path, BundleOpenMode.CreateNew, BundleAccessMode.ReadWrite, BundleShareMode.None, null))
            {
                foreach (var name in Names)
                {
                    // Each entry is appended, then its data is written through its own stream,
                    // then its attributes are set.
                    var entry = provider.AppendEntry(name);
                    // The bodies are ASCII, so the byte count stored as "size" equals the string
                    // length.
                    var data = Encoding.UTF8.GetBytes(Content(name));
                    using (var s = provider.CreateDataEntryStream(entry, BundleAccessMode.Write))
                        s.Write(data, 0, data.Length);
                    provider.SetEntryAttributes(entry, Json("size", (long)data.Length, "title", "Title " + name, "type", "text/plain"));
                }
                // The public bundle attribute names the first entry as the main file.
                provider.SetBundleAttrubute(BundleAttribute.Public, Json("main_file", Names[0], "title", "Sample bundle"));
            }
            return path;
        }

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each call makes a new name in the
        /// temp folder; no file is created here.
        /// </summary>
        internal static string TempFile(string extension)
        {
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        [Fact]
        public void WriteReopenReadDelete()
        {
            // Reopened in ReadWrite mode because this test deletes an entry.
            var path = WriteContainer(TempFile(".ares"));

            using (var provider = new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.ReadWrite, BundleShareMode.None, null))
            {
                var entries = provider.GetEntryList();
                Assert.Equal(Names, entries.Select(e => e.Path).ToArray());
                foreach (var entry in entries)
                {
                    using (var s = provider.CreateDataEntryStream(entry, BundleAccessMode.Read))
                    {
                        // The buffer is three bytes longer and the read goes to offset 3, so the
                        // check also shows that Read honours its offset and returns the whole
                        // entry in one call.
                        var buffer = new byte[s.Length + 3];
                        Assert.Equal((int)s.Length, s.Read(buffer, 3, (int)s.Length));
                        Assert.Equal(Content(entry.Path), Encoding.UTF8.GetString(buffer, 3, (int)s.Length));
                    }
                    // The attribute bytes are decoded and searched for the title rather than
                    // parsed.
                    Assert.Contains("Title " + entry.Path, Encoding.UTF8.GetString(provider.GetEntryAttributes(entry)));
                }
                Assert.Contains("Sample bundle", Encoding.UTF8.GetString(provider.GetBundleAttribute(BundleAttribute.Public)));
                // Removes the middle entry, css/style.css.
                provider.DeleteEntry(entries[1]);
            }

            // A read-only reopen shows the deletion was persisted and the two remaining entries
            // kept their order.
            using (var provider = new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.Read, BundleShareMode.Read, null))
                Assert.Equal(new[] { Names[0], Names[2] }, provider.GetEntryList().Select(e => e.Path).ToArray());
        }

        [Fact]
        public void EntriesPastTheFirstTableBlockKeepTheirSlots()
        {
            var path = TempFile(".ares");
            // file0 through file299.
            var names = Enumerable.Range(0, 300).Select(i => "file" + i).ToArray();
            // No attributes here; Write is given the string length, which equals the byte count
            // because the text is ASCII.
            using (var provider = new FileDataProvider(path, BundleOpenMode.CreateNew, BundleAccessMode.ReadWrite, BundleShareMode.None, null))
                foreach (var name in names)
                    using (var s = provider.CreateDataEntryStream(provider.AppendEntry(name), BundleAccessMode.Write))
                        s.Write(Encoding.UTF8.GetBytes(Content(name)), 0, Content(name).Length);

            using (var provider = new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.ReadWrite, BundleShareMode.None, null))
            {
                var entries = provider.GetEntryList();
                Assert.Equal(names, entries.Select(e => e.Path).ToArray());
                foreach (var entry in entries)
                    using (var s = provider.CreateDataEntryStream(entry, BundleAccessMode.Read))
                        Assert.Equal(Content(entry.Path), new StreamReader(s).ReadToEnd());
                // Deleting index 200 and then appending must put "new" at index 200, in the freed
                // slot, rather than at the end.
                provider.DeleteEntry(entries[200]);
                provider.AppendEntry("new");
                Assert.Equal(names.Take(200).Concat(new[] { "new" }).Concat(names.Skip(201)), provider.GetEntryList().Select(e => e.Path));
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task SynchronizedAsyncCallsReleaseTheLock()
        {
            var path = WriteContainer(TempFile(".ares"));
            // The synchronized wrapper exposes SyncRoot as the lock object it uses.
            using (var provider = DataProvider.Synchronized(new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.Read, BundleShareMode.Read, null)))
            {
                var entry = provider.GetEntryList()[0];
                Assert.NotNull(await provider.GetEntryAttributesAsync(entry, default(System.Threading.CancellationToken), null));
                // A successful TryEnter after the awaited call shows the wrapper no longer holds
                // the lock; it is released at once so the calls below are not blocked.
                Assert.True(System.Threading.Monitor.TryEnter(provider.SyncRoot));
                System.Threading.Monitor.Exit(provider.SyncRoot);
                Assert.NotNull(await provider.GetBundleAttributeAsync(BundleAttribute.Public, default(System.Threading.CancellationToken), null));

                // The listing holds the lock while it runs; an entry stream closes the wrapped one.
                var probe = new LockProbe { SyncRoot = provider.SyncRoot };
                // The probe is handed to the listing as its progress sink and samples the lock on
                // each report, one report per entry.
                Assert.Equal(Names.Length, (await provider.GetEntryListAsync(default(System.Threading.CancellationToken), probe)).Length);
                // One false per entry: the lock could not be taken during any report.
                Assert.Equal(new[] { false, false, false }, probe.Free);
                var stream = provider.CreateDataEntryStream(entry, BundleAccessMode.Read);
                stream.Dispose();
                // Disposing the entry stream leaves it unreadable.
                Assert.False(stream.CanRead);
            }
        }

        /// <summary>
        /// Progress sink that records, on each report, whether SyncRoot could be taken at that
        /// moment.
        /// </summary>
        private class LockProbe : IProgress<BundlesLibrary.Specification.IDataItemDescription<BundlesLibrary.Specification.IEntryInformation>>
        {
            public object SyncRoot;
            public readonly System.Collections.Generic.List<bool> Free = new System.Collections.Generic.List<bool>();

            public void Report(BundlesLibrary.Specification.IDataItemDescription<BundlesLibrary.Specification.IEntryInformation> value)
            {
                // TryEnter with no timeout returns at once instead of waiting.
                var free = System.Threading.Monitor.TryEnter(SyncRoot);
                Free.Add(free);
                // Exits only when it entered, so the probe never keeps the lock after a report.
                if (free)
                    System.Threading.Monitor.Exit(SyncRoot);
            }
        }
    }
}
