/*
 * Stores bundle files as ZIP entries through SharpZipLib's ZipFile, holding encoded data fully in
 * memory on the way in and out. Each change runs in its own BeginUpdate/CommitUpdate pair, so it
 * is written to disk when the call returns. Such changes are adding files, deleting one, rewriting
 * properties and rewriting the archive comment. Entries are found through FindEntry, and attribute
 * sets are packed by the base class and stored as base64 text. Entry and property members need
 * createNew or load first, since _zip is null until then.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ICSharpCode.SharpZipLib.Zip;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;

namespace Pelteno.ContainerManager.Bundles
{
    /// <summary>
    /// Bundle in a ZIP file: each file is an entry holding its encoded data. File properties are kept,
    /// encoded and base64, in the entry comment; bundle properties and bundle info in the archive
    /// comment (first and second line).
    /// </summary>
    public class ZipBundle : Bundle
    {
        private ZipFile _zip;
        private string _file;

        public ZipBundle(DataEncodersFactory dataEncodersFactory, AttributePackager attributePackager, bool isLocal, KeySource keySource)
            : base(dataEncodersFactory, attributePackager, isLocal, keySource)
        {
        }

        public override string getName()
        {
            return "ZIP";
        }

        public override void createNew(string file)
        {
            close();
            _file = file;
            _zip = ZipFile.Create(file);
            // The empty update writes a valid, empty archive to disk at once.
            _zip.BeginUpdate();
            _zip.CommitUpdate();
        }

        public override void delete()
        {
            close();
            File.Delete(_file);
        }

        public override void load(string file)
        {
            close();
            _file = file;
            // Opens an existing archive; later changes go through update blocks on the same
            // ZipFile.
            _zip = new ZipFile(file);
        }

        public override void close()
        {
            if (_zip != null)
                _zip.Close();
            _zip = null;
        }

        private ZipEntry FindEntry(string filePath)
        {
            var entry = _zip.GetEntry(filePath);
            // Directory entries count as missing, so only real files are returned.
            if (entry == null || !entry.IsFile)
                throw new FileNotFoundException("No such file in bundle.", filePath);
            return entry;
        }

        public override Stream getFile(string filePath)
        {
            // The entry is copied into memory so the returned stream stays readable after the ZIP
            // input stream is disposed here.
            var data = new MemoryStream();
            using (var input = _zip.GetInputStream(FindEntry(filePath)))
                input.CopyTo(data);
            // Rewound so the decoder reads from the first byte.
            data.Position = 0;
            return getFileDecoderStream(filePath, data);
        }

        public override void putFile(string filePath, Stream fileData)
        {
            putFile(filePath, fileData, null);
        }

        public override Stream getFile(string filePath, AttributeSet properties)
        {
            getFileProperties(filePath, properties);
            return getFile(filePath);
        }

        public override void putFile(string filePath, Stream fileData, AttributeSet properties)
        {
            // A single file goes through putFiles so it shares the same update logic.
            putFiles(new[] { filePath }, new[] { fileData }, new[] { properties });
        }

        public override void putFiles(string[] files, Stream[] streams, AttributeSet[] properties)
        {
            // All files of one call are committed together by the single CommitUpdate below.
            _zip.BeginUpdate();
            for (int i = 0; i < files.Length; i++)
            {
                // Encoding goes to memory first because ZipFile reads the data source only when
                // the update is committed.
                var encoded = new MemoryStream();
                using (var encoder = getFileEncoderStream(files[i], encoded))
                    streams[i].CopyTo(encoder);
                // CleanName turns the path into ZIP form, so the stored name can differ from
                // filePath; for example, backslashes become '/'.
                var entry = new ZipEntry(ZipEntry.CleanName(files[i]));
                if (properties != null && properties[i] != null)
                    entry.Comment = Convert.ToBase64String(encodeAttributes(properties[i]));
                _zip.Add(new BytesDataSource(encoded.ToArray()), entry);
            }
            _zip.CommitUpdate();
        }

        public override void deleteFile(string filePath)
        {
            _zip.BeginUpdate();
            _zip.Delete(FindEntry(filePath));
            _zip.CommitUpdate();
        }

        public override void getFileProperties(string filePath, AttributeSet properties)
        {
            var comment = FindEntry(filePath).Comment;
            // An empty or missing comment means the file has no properties.
            if (!string.IsNullOrEmpty(comment))
                decodeAttributes(Convert.FromBase64String(comment), properties);
        }

        public override void setFileProperties(string filePath, AttributeSet properties)
        {
            var existing = FindEntry(filePath);
            // The bytes read back are still encoded, so they are re-added as they are and only the
            // comment changes.
            var data = new MemoryStream();
            using (var input = _zip.GetInputStream(existing))
                input.CopyTo(data);
            // The new entry keeps the existing entry's name.
            var entry = new ZipEntry(existing.Name) { Comment = Convert.ToBase64String(encodeAttributes(properties)) };
            _zip.BeginUpdate();
            _zip.Add(new BytesDataSource(data.ToArray()), entry);
            _zip.CommitUpdate();
        }

        public override AttributeSet getBundleProperties(AttributeSet properties)
        {
            return ReadCommentLine(0, properties);
        }

        public override void setBundleProperties(AttributeSet properties)
        {
            WriteCommentLine(0, properties);
        }

        public override AttributeSet getBundleInfo(AttributeSet info)
        {
            return ReadCommentLine(1, info);
        }

        public override void setBundleInfo(AttributeSet properties)
        {
            WriteCommentLine(1, properties);
        }

        public override List<string> getFileNames()
        {
            return _zip.Cast<ZipEntry>().Where(e => e.IsFile).Select(e => e.Name).ToList();
        }

        private AttributeSet ReadCommentLine(int line, AttributeSet properties)
        {
            var lines = (_zip.ZipFileComment ?? string.Empty).Split('\n');
            if (lines.Length > line && lines[line].Length > 0)
                decodeAttributes(Convert.FromBase64String(lines[line]), properties);
            return properties;
        }

        private void WriteCommentLine(int line, AttributeSet properties)
        {
            var lines = (_zip.ZipFileComment ?? string.Empty).Split('\n').ToList();
            while (lines.Count < 2)
                lines.Add(string.Empty);
            lines[line] = Convert.ToBase64String(encodeAttributes(properties));
            _zip.BeginUpdate();
            _zip.SetComment(string.Join("\n", lines));
            _zip.CommitUpdate();
        }

        /// <summary>
        /// Returns a fresh stream over the same bytes on every GetSource call, so the data can be
        /// read more than once.
        /// </summary>
        private class BytesDataSource : IStaticDataSource
        {
            private readonly byte[] _data;

            public BytesDataSource(byte[] data)
            {
                _data = data;
            }

            public Stream GetSource()
            {
                return new MemoryStream(_data);
            }
        }
    }
}
