/*
 * Reads a license stored as a gzip-compressed file whose decompressed bytes are attribute data.
 * open only records the path; getProperties and delete reopen that path on each call, so open must
 * come first. readSignature reuses getProperties and decodes a base64 "signature" attribute into
 * raw bytes.
 */
using System;
using System.IO;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;
using ContainerManager.Commons;
using ICSharpCode.SharpZipLib.GZip;

namespace Pelteno.ContainerManager.Licenses
{
    class ZipLicense : License, Signable
    {
        /// <summary>
        /// Path recorded by open; null until open is called.
        /// </summary>
        private string currentFile;
        public ZipLicense(DataEncodersFactory dataEncodersFactory, AttributePackager attributePackager, KeySource keySource) : base(dataEncodersFactory, attributePackager, keySource)
        {
        }

        public override string getName()
        {
            return ("ZIP");
        }

        /// <summary>
        /// Nothing is read or checked here, so a missing file only fails in later calls.
        /// </summary>
        public override void open(string file)
        {
            this.currentFile = file;
        }

        public override void close()
        {
        }

        public override void delete()
        {
            File.Delete(this.currentFile);
        }

        public override AttributeSet setProperties(AttributeSet properties)
        {
            throw new NotImplementedException();
        }

        public override AttributeSet getProperties(AttributeSet properties)
        {
            MemoryStream licenseMemoryStream;
            using (FileStream compressedFileStream = new FileStream(this.currentFile, FileMode.Open))
            {
                licenseMemoryStream = new MemoryStream();
                // The whole file is decompressed into memory and the file is closed before the
                // packager runs.
                using (GZipInputStream decompressedStream = new GZipInputStream(compressedFileStream))
                {
                    decompressedStream.CopyTo(licenseMemoryStream);
                }
            }

            // Fills the caller's set in place; the same instance is returned.
            this.attributePackager.unpack(licenseMemoryStream.ToArray(), properties);

            return properties;
        }

        public void writeSignature(byte[] signature)
        {
            throw new NotImplementedException();
        }

        public byte[] readSignature()
        {
            var attributeSet = new MemAttributeSet();
            this.getProperties(attributeSet);

            var base64Signature = attributeSet.getStringAttribute("signature");
            // A missing signature gives null, while malformed base64 makes FromBase64String throw
            // FormatException.
            if (base64Signature == null)
            {
                return null;
            }

            return Convert.FromBase64String(base64Signature);
        }
    }
}
