/*
 * Defines the abstract container (bundle) that stores named files plus per-file and bundle-wide
 * attribute sets, leaving the storage format to subclasses. Each bundle holds a KeySource, a
 * DataEncodersFactory and an AttributePackager supplied by the constructor. The protected helpers
 * combine them: on every call they ask the key source for a per-file key or the attributes key and
 * hand it to the factory, which wraps a stream in an encoder or decoder. Attribute sets travel as
 * packed bytes, so encodeAttributes packs and then encrypts, and decodeAttributes decrypts and
 * then unpacks into a caller-supplied set.
 */
using System.Collections.Generic;
using System.IO;
using Pelteno.Commons.Utils;
using Pelteno.ContainerManager.AttributeSets;
using Pelteno.ContainerManager.DataEncoders;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Packagers;

namespace Pelteno.ContainerManager.Bundles
{
    public abstract class Bundle
    {
        /// <summary>
        /// Reachable directly and through getKeySource/setKeySource. The helpers below read it on
        /// every call, so it must be non-null before any of them run. Replacing it changes the keys
        /// used by streams opened afterwards.
        /// </summary>
        public KeySource keySource;
        protected DataEncodersFactory dataEncodersFactory;
        protected AttributePackager attributePackager;


        public abstract string getName();

        public abstract void createNew(string file);

        public abstract void delete();

        public abstract void load(string file);

        public abstract void close();

        public abstract Stream getFile(string filePath);

        public abstract void putFile(string filePath, Stream fileData);

        public abstract Stream getFile(string filePath,
            AttributeSet properties);

        public abstract void putFile(string filePath, Stream fileData,
            AttributeSet properties);

        public abstract void putFiles(string[] files,
            Stream[] streams, AttributeSet[] properties);

        public abstract void deleteFile(string filePath);

        public abstract void getFileProperties(string filePath,
            AttributeSet properties);

        public abstract void setFileProperties(string filePath,
            AttributeSet properties);

        public abstract AttributeSet getBundleProperties(AttributeSet properties);
        public abstract void setBundleProperties(AttributeSet properties);

        public abstract AttributeSet getBundleInfo(AttributeSet info);
        public abstract void setBundleInfo(AttributeSet properties);

        public abstract List<string> getFileNames();


        protected Bundle(DataEncodersFactory dataEncodersFactory, AttributePackager attributePackager, bool isLocal,
            KeySource keySource)
        {
            this.dataEncodersFactory = dataEncodersFactory;
            this.keySource = keySource;
            this.attributePackager = attributePackager;
            this.isLocal = isLocal;
        }

        /// <summary>
        /// Set only by the constructor, because the setter is private.
        /// </summary>
        public bool isLocal { get; private set; }

        public KeySource getKeySource()
        {
            return keySource;
        }

        public void setKeySource(KeySource keySource)
        {
            this.keySource = keySource;
        }

        public DataEncodersFactory getDataEncodersFactory()
        {
            return dataEncodersFactory;
        }

        public void setDataEncodersFactory(DataEncodersFactory factory)
        {
            dataEncodersFactory = factory;
        }

        protected Stream getFileEncoderStream(string filePath, Stream output)
        {
            return dataEncodersFactory.getEncoder(keySource.getFileKey(filePath), output);
        }

        protected Stream getFileDecoderStream(string filePath, Stream input)
        {
            return dataEncodersFactory.getDecoder(keySource.getFileKey(filePath), input);
        }

        protected Stream getHeaderEncoderStream(Stream output)
        {
            return dataEncodersFactory.getEncoder(keySource.getAttributesKey(), output);
        }

        protected Stream getHeaderDecoderStream(Stream input)
        {
            return dataEncodersFactory.getDecoder(keySource.getAttributesKey(), input);
        }

        /// <summary>
        /// Wraps the raw bytes in a decoder that uses the attributes key and the factory's default
        /// read buffer. It drains the decoder into memory and lets the packager fill properties in
        /// place.
        /// </summary>
        protected void decodeAttributes(byte[] data, AttributeSet properties)
        {
            Stream hdrIn = StreamConverter.ToStream(data);
            DataDecoder hdecoder = dataEncodersFactory.getDecoder(keySource.getAttributesKey(), hdrIn);
            var mem = new MemoryStream();
            hdecoder.CopyTo(mem);
            attributePackager.unpack(mem.ToArray(), properties);
        }

        protected byte[] encodeAttributes(AttributeSet attrs)
        {
            byte[] hdata = attributePackager.pack(attrs);

            Stream output = new MemoryStream();
            // The using block disposes the encoder, which writes the remaining whole blocks and
            // the final transformed block before ToArray runs. Disposing also closes the
            // MemoryStream, but its ToArray still returns the contents once it is closed.
            using (
                DataEncoder hencoder = dataEncodersFactory.getEncoder(keySource.getAttributesKey(), output))
            {
                hencoder.Write(hdata, 0, hdata.Length);
            }

            return ((MemoryStream)output).ToArray();
        }
    }
}
