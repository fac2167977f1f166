/*
 * Abstract entry store over a stream, with a static Open that writes or checks the file header and
 * picks the version's implementation. On create, the header is written and a version-1 stream
 * initializes an empty bundle after it. On open, the header is read back and its version selects a
 * factory whose stream loads the bundle from the header's end. Subclasses implement the entry and
 * attribute operations, each in a synchronous and a Task-based form.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BundlesLibrary.Constants;
using BundlesLibrary.Misc;
using BundlesLibrary.Specification;

namespace BundlesLibrary.IO
{
	/// <summary>
	/// Пакет поверх потока. The file starts with a header: the bundle magic (the same character
	/// codes as 005 LocalBundleTypeResolver's Pelteno header) and the int32 stream version;
	/// the version's block table follows right after it.
	/// </summary>
	public abstract class DataStream : IDisposable
	{
		/// <summary>
		/// Six ASCII bytes; with the four-byte version after them the header is ten bytes long.
		/// </summary>
		private static readonly byte[] Magic = Encoding.ASCII.GetBytes($"{(char) 65}{(char) 90}{(char) 66}{(char) 85}{(char) 75}{(char) 65}");

		/// <summary>
		/// Version-to-factory table; only version 1 is registered, so any other stored version is
		/// refused.
		/// </summary>
		private static readonly Dictionary<int, DataStreamFactory> Factories = new Dictionary<int, DataStreamFactory>
		{
			{DataStreamV1.Version, new DataStreamV1.DataStreamV1Factory()}
		};

		public delegate void ReadWriteByteCallback(long transferred, long bytes);

		public abstract int StreamVersion { get; }

		/// <summary>
		/// Создаёт новый пакет (create) или открывает существующий в потоке.
		/// </summary>
		public static DataStream Open(Stream stream, bool create, byte[] cryptKeyForPath)
		{
			if (stream == null) throw new ArgumentNullException("stream");

			if (create)
			{
				// Creating truncates whatever the stream held, so it must be writable and
				// seekable.
				stream.SetLength(0);
				stream.Write(Magic, 0, Magic.Length);
				// BitConverter uses the machine's byte order, the same order ToInt32 uses when
				// reading.
				stream.Write(BitConverter.GetBytes(DataStreamV1.Version), 0, sizeof(int));
				DataStream created = Factories[DataStreamV1.Version].Create(stream, cryptKeyForPath);
				// The position after the header, ten, is where the new bundle's data starts.
				created.InitializeNewBundle(stream.Position);
				stream.Flush();
				return created;
			}

			var header = new byte[Magic.Length + sizeof(int)];
			// Reading always restarts at offset zero, whatever the stream's current position.
			stream.Seek(0, SeekOrigin.Begin);
			int total = stream.ReadFully(header);
			for (int i = 0; i < Magic.Length; i++)
			{
				// A short read fails on the first check; for example, a four-byte stream gives
				// total 4, not 10, and throws.
				if (total != header.Length || header[i] != Magic[i])
					throw new InvalidDataException("Заголовок пакета не распознан.");
			}
			DataStreamFactory factory;
			// The version is the int32 at offset six, right after the magic.
			if (!Factories.TryGetValue(BitConverter.ToInt32(header, Magic.Length), out factory))
				throw new InvalidDataException("Версия пакета не поддерживается.");
			DataStream dataStream = factory.Create(stream, cryptKeyForPath);
			// The bundle is loaded from offset ten, just past the header.
			dataStream.LoadBundle(header.Length);
			return dataStream;
		}

		public abstract Stream CreateDataEntryStream(IEntryInformation entryInformation, BundleAccessMode accessMode);

		public abstract byte[] GetEntryAttribute(IEntryInformation entryInformation);

		public abstract Task<byte[]> GetEntryAttributeAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress);

		public abstract IEntryInformation[] GetEntryList();

		public abstract Task<IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress);

		public abstract IEntryInformation AppendEntry(string entryPath);

		public abstract Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress);

		public abstract byte[] GetBundleAttribute(BundleAttribute bundleAttribute);

		public abstract Task<byte[]> GetBundleAttributeAsync(BundleAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress);

		public abstract void SetBundleAttrubute(BundleAttribute bundleAttribute, byte[] attributes);

		public abstract Task SetBundleAttrubuteAsync(BundleAttribute bundleAttribute, byte[] attributes, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress);

		public abstract void SetEntryAttribute(IEntryInformation entryInformation, byte[] attributes);

		public abstract Task SetEntryAttributeAsync(IEntryInformation entryInformation, byte[] attributes, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress);

		public abstract void DeleteEntry(IEntryInformation entryInformation);

		public abstract Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress);

		protected internal abstract void LoadBundle(long position);

		protected internal abstract void InitializeNewBundle(long position);

		/// <summary>
		/// Standard dispose pattern: subclasses release resources by overriding Dispose(bool).
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
		}
	}
}
