/*
 * Implements the bundle operations over a synchronized data provider opened on one file: createNew
 * opens it read-write, load opens it read-only, and close disposes it. File data passes through
 * the base class's encoder and decoder streams on its way to and from the provider. Attribute sets
 * pass through encodeAttributes and decodeAttributes on the same path. Entries are found by exact
 * path through FindEntry, which every per-file read, delete and property call goes through. Entry
 * and property members need createNew or load first, since _provider is null until then.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BundlesLibrary.AdHoc;
using BundlesLibrary.Constants;
using BundlesLibrary.Specification;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;

namespace Pelteno.ContainerManager.Bundles.PELTENO
{
    /// <summary>
    /// Bundle in the native container (004 BundlesLibrary): each file is an entry holding its encoded data,
    /// file properties are the entry attributes, bundle properties the Public and bundle info the System attribute.
    /// </summary>
    public class PeltenoBundle : Bundle
    {
        /// <summary>
        /// Path of the open file, kept so delete can remove it after closing.
        /// </summary>
        private string _file;
        /// <summary>
        /// Null until createNew or load, and again after close.
        /// </summary>
        private DataProvider _provider;

        public PeltenoBundle(DataEncodersFactory dataEncodersFactory, AttributePackager attributePackager, bool isLocal, KeySource keySource)
            : base(dataEncodersFactory, attributePackager, isLocal, keySource)
        {
        }

        public override string getName()
        {
            return "PELTENO";
        }

        public override void createNew(string file)
        {
            // Closing first disposes any provider already open, so one instance can switch files
            // without leaving the old one open.
            close();
            _file = file;
            // Opened read-write with no sharing, so no other opener can use the file while it is
            // open.
            _provider = DataProvider.Synchronized(new FileDataProvider(file, BundleOpenMode.CreateNew, BundleAccessMode.ReadWrite, BundleShareMode.None, null));
        }

        public override void delete()
        {
            close();
            // The provider is closed before deleting so it no longer holds the file.
            File.Delete(_file);
        }

        public override void load(string file)
        {
            close();
            _file = file;
            // Opened read-only with read sharing, so several readers can load the same file.
            _provider = DataProvider.Synchronized(new FileDataProvider(file, BundleOpenMode.Open, BundleAccessMode.Read, BundleShareMode.Read, null));
        }

        public override void close()
        {
            if (_provider != null)
                _provider.Dispose();
            _provider = null;
        }

        private IEntryInformation FindEntry(string filePath)
        {
            // Linear scan by exact, case-sensitive path; the first match wins.
            var entry = _provider.GetEntryList().FirstOrDefault(e => e.Path == filePath);
            if (entry == null)
                throw new FileNotFoundException("No such file in bundle.", filePath);
            return entry;
        }

        public override Stream getFile(string filePath)
        {
            return getFileDecoderStream(filePath, _provider.CreateDataEntryStream(FindEntry(filePath), BundleAccessMode.Read));
        }

        public override void putFile(string filePath, Stream fileData)
        {
            putFile(filePath, fileData, null);
        }

        public override Stream getFile(string filePath, AttributeSet properties)
        {
            // Properties are filled before the stream is opened, so a missing path throws before
            // any stream exists.
            getFileProperties(filePath, properties);
            return getFile(filePath);
        }

        public override void putFile(string filePath, Stream fileData, AttributeSet properties)
        {
            // A new entry is appended without checking whether the path already exists.
            var entry = _provider.AppendEntry(filePath);
            // Disposing the encoder ends the entry's data before any attributes are written.
            using (var encoder = getFileEncoderStream(filePath, _provider.CreateDataEntryStream(entry, BundleAccessMode.Write)))
                fileData.CopyTo(encoder);
            if (properties != null)
                _provider.SetEntryAttributes(entry, encodeAttributes(properties));
        }

        public override void putFiles(string[] files, Stream[] streams, AttributeSet[] properties)
        {
            // properties may be null for none; otherwise the three arrays are matched by index.
            for (int i = 0; i < files.Length; i++)
                putFile(files[i], streams[i], properties == null ? null : properties[i]);
        }

        public override void deleteFile(string filePath)
        {
            _provider.DeleteEntry(FindEntry(filePath));
        }

        public override void getFileProperties(string filePath, AttributeSet properties)
        {
            var data = _provider.GetEntryAttributes(FindEntry(filePath));
            // An entry without stored attributes leaves the caller's set unchanged.
            if (data != null)
                decodeAttributes(data, properties);
        }

        public override void setFileProperties(string filePath, AttributeSet properties)
        {
            _provider.SetEntryAttributes(FindEntry(filePath), encodeAttributes(properties));
        }

        public override AttributeSet getBundleProperties(AttributeSet properties)
        {
            return ReadBundleAttribute(BundleAttribute.Public, properties);
        }

        public override void setBundleProperties(AttributeSet properties)
        {
            _provider.SetBundleAttrubute(BundleAttribute.Public, encodeAttributes(properties));
        }

        public override AttributeSet getBundleInfo(AttributeSet info)
        {
            return ReadBundleAttribute(BundleAttribute.System, info);
        }

        public override void setBundleInfo(AttributeSet properties)
        {
            _provider.SetBundleAttrubute(BundleAttribute.System, encodeAttributes(properties));
        }

        public override List<string> getFileNames()
        {
            return _provider.GetEntryList().Select(e => e.Path).ToList();
        }

        private AttributeSet ReadBundleAttribute(BundleAttribute attribute, AttributeSet properties)
        {
            var data = _provider.GetBundleAttribute(attribute);
            if (data != null)
                decodeAttributes(data, properties);
            // Returns the same set it was given, now filled, so calls can be chained as
            // BundleClient does.
            return properties;
        }
    }
}
