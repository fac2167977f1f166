/*
 * Opens a bundle file once and serves its properties, file list, per-file properties and file
 * contents through whichever backend the file's kind selected: a ZipFile or a synchronized native
 * provider. Exactly one of the two fields is set, and every public method branches on whether the
 * ZIP field is null. Contents and properties come back as streams; ZIP data is copied into memory,
 * while a native file is returned as the provider's own entry stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BundlesLibrary.AdHoc;
using BundlesLibrary.Constants;
using BundlesLibrary.Specification;
using Client.BundleServices.Portable.Classes;
using Client.BundleServices.Portable.Enums;
using Client.BundleServices.Portable.Exceptions;
using Client.BundleServices.Portable.Interfaces;
using ICSharpCode.SharpZipLib.Zip;

namespace Client.BundleServices.Classes
{
    /// <summary>
    /// A bundle file as stored: properties and files are handed out raw, as written (encrypted or not).
    /// The kind is picked by the leading bytes (LocalBundleTypeResolver): a ZIP keeps properties in the
    /// archive and entry comments (base64, as 001 ZipBundle writes them); the native container (004)
    /// keeps them in its Public bundle attribute and in the entry attributes.
    /// </summary>
    public class AggBundle : IAggBundle
    {
        private readonly ZipFile _zip;
        private readonly DataProvider _provider;

        public AggBundle(string path)
        {
            if (!File.Exists(path))
                throw new PeltenoBundleSourceNotFoundException();

            // The type is resolved on a short-lived stream that is closed before the backend opens
            // the path itself.
            LocalBundleType type;
            using (var stream = File.OpenRead(path))
                type = new LocalBundleTypeResolver().Resolve(stream);

            if (type == LocalBundleType.Zip)
                _zip = new ZipFile(path);
            else
                _provider = DataProvider.Synchronized(new FileDataProvider(path, BundleOpenMode.Open, BundleAccessMode.Read, BundleShareMode.Read, null));
        }

        public Stream ReadProperties()
        {
            if (_zip != null)
                return new MemoryStream(FromBase64((_zip.ZipFileComment ?? string.Empty).Split('\n')[0]));
            return new MemoryStream(_provider.GetBundleAttribute(BundleAttribute.Public) ?? new byte[0]);
        }

        public IEnumerable<string> GetFiles()
        {
            if (_zip != null)
                return _zip.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name).ToList();
            return _provider.GetEntryList().Select(e => e.Path).ToList();
        }

        public Stream ReadFileProperties(string path)
        {
            if (_zip != null)
                return new MemoryStream(FromBase64(FindZipEntry(path).Comment));
            return new MemoryStream(_provider.GetEntryAttributes(FindEntry(path)) ?? new byte[0]);
        }

        public Stream ReadFile(string path)
        {
            if (_zip != null)
            {
                var data = new MemoryStream();
                // Reads of the shared ZipFile are serialized by locking it, and the whole entry is
                // copied before the lock is released.
                lock (_zip)
                {
                    using (var input = _zip.GetInputStream(FindZipEntry(path)))
                        input.CopyTo(data);
                }
                // Rewound so the caller reads from the first byte.
                data.Position = 0;
                return data;
            }
            return _provider.CreateDataEntryStream(FindEntry(path), BundleAccessMode.Read);
        }

        public void Dispose()
        {
            if (_zip != null)
                _zip.Close();
            if (_provider != null)
                _provider.Dispose();
        }

        private ZipEntry FindZipEntry(string path)
        {
            var entry = _zip.GetEntry(path);
            if (entry == null || !entry.IsFile)
                throw new PeltenoBundleSourceFileNotFoundException(path);
            return entry;
        }

        private IEntryInformation FindEntry(string path)
        {
            // A linear search with exact, case-sensitive string equality; a missing path throws
            // rather than returning null.
            var entry = _provider.GetEntryList().FirstOrDefault(e => e.Path == path);
            if (entry == null)
                throw new PeltenoBundleSourceFileNotFoundException(path);
            return entry;
        }

        private static byte[] FromBase64(string text)
        {
            return string.IsNullOrEmpty(text) ? new byte[0] : Convert.FromBase64String(text);
        }
    }
}
