using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using BundlesLibrary.AdHoc;
using BundlesLibrary.Constants;
using BundlesLibrary.Misc;
using BundlesLibrary.Specification;
using Resources = BundlesLibrary.Properties.Resources;

namespace BundlesLibrary.IO
{
	internal sealed partial class DataStreamV1 : DataStream
	{
		/// <summary>
		/// Number of slots in each table region that AppendEmptyEntryTable writes;
		/// EnumerateEntryDescription also divides an entry count by it to get a block count, for
		/// example 129 entries give ceil(129 / 128) = 2 blocks.
		/// </summary>
		public const int BundleFileEntriesCapacity = 128;
		private const string BundleEntryPath = "";
		/// <summary>
		/// Header cache shared by every chain walk; each block header written to the stream must
		/// also be put here, or later walks see the old size and link.
		/// </summary>
		private readonly BlockCollection _blockCollection;
		/// <summary>
		/// Key for entry names; null or empty makes CryptographyManager run without cryptography,
		/// so names are only encoded with Encoding.Default.
		/// </summary>
		private readonly byte[] _cryptKeyForPath;
		private readonly DataSource _dataSource;
		/// <summary>
		/// The bundle's System slot, set by LoadBundle or InitializeNewBundle; the bundle-attribute
		/// methods throw InvalidOperationException while it is null.
		/// </summary>
		private EntryInformation _bundleEntryInformation;
		/// <summary>
		/// Offset of the table's first block; InitializeNewBundle also stores it as the bundle
		/// slot's EntryData offset, which LoadEntryTable uses to recognise that slot.
		/// </summary>
		private long _offsetToStream;
		/// <summary>
		/// Holds a DataStreamV1State as an int so Interlocked can switch it; None means no
		/// operation is running.
		/// </summary>
		private int _state;

		/// <summary>
		/// Private; instances come from DataStreamV1Factory and still need LoadBundle or
		/// InitializeNewBundle before the table is usable.
		/// </summary>
		private DataStreamV1(Stream stream, byte[] cryptKeyForPath)
		{
			_cryptKeyForPath = cryptKeyForPath;
			_dataSource = new DataSource(stream);
			_blockCollection = new BlockCollection(_dataSource);
		}

		public static int Version
		{
			get
			{
				return 1;
			}
		}

		public override int StreamVersion
		{
			get
			{
				return Version;
			}
		}

		/// <summary>
		/// Returns a stream over the entry's EntryData chain. Creating it claims no state, but each
		/// Read and Write on it does, so those throw while another operation runs.
		/// </summary>
		public override Stream CreateDataEntryStream(IEntryInformation entryInformation, BundleAccessMode accessMode)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");

			return new TableEntryStream((EntryInformation)entryInformation, this, AttributeType.EntryData, accessMode.ToFileAccess());
		}

		/// <summary>
		/// Reads the entry's whole attribute chain in one go and returns null when the entry has no
		/// attribute chain yet.
		/// </summary>
		public override byte[] GetEntryAttribute(IEntryInformation entryInformation)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");

			CheckNoneAndChangeState(DataStreamV1State.GettingEntryAttribute);
			try
			{
				return GetEntryAttributeInternal((EntryInformation)entryInformation, CancellationToken.None, null);
			}
			finally
			{
				ResetState();
			}
		}

		public override Task<byte[]> GetEntryAttributeAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");

			CheckNone();

			// CheckNone above fails fast on the caller's thread without claiming; the real claim
			// happens inside the task. claimed makes the continuation reset the state only if this
			// task took it, so a task that lost the race leaves the winner's state alone.
			// task.Result rethrows a failure wrapped in AggregateException, so the returned task
			// faults too.
			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.GettingEntryAttribute);
				claimed = true;
				return GetEntryAttributeInternal((EntryInformation)entryInformation, cancellationToken, progress);
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) =>
				{
					if (claimed) ResetState();
					return task.Result;
				}, null, TaskContinuationOptions.ExecuteSynchronously);
		}

		public override IEntryInformation[] GetEntryList()
		{
			CheckNoneAndChangeState(DataStreamV1State.GettingEntryList);
			try
			{
				// Lists valid, non-deleted slots from the second raw slot onwards; LoadEntryTable
				// skips raw slot 0, where the bundle slot lies.
				return LoadEntryTable(_offsetToStream, structure => structure.Flags != TableEntryStructure.BundleEntryFlag.Deleted, CancellationToken.None, null);
			}
			finally
			{
				ResetState();
			}
		}

		public override Task<IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
		{
			CheckNone();

			// Same claim-and-reset pattern as GetEntryAttributeAsync; progress gets one report per
			// listed entry.
			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.GettingEntryList);
				claimed = true;
				return LoadEntryTable(_offsetToStream, structure => structure.Flags != TableEntryStructure.BundleEntryFlag.Deleted, CancellationToken.None, progress);
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) =>
				{
					if (claimed) ResetState();
					return task.Result;
				}, null, TaskContinuationOptions.ExecuteSynchronously);
		}

		public override IEntryInformation AppendEntry(string entryPath)
		{
			if (entryPath == null) throw new ArgumentNullException("entryPath");

			CheckNoneAndChangeState(DataStreamV1State.AppendingEntry);
			try
			{
				// Reuses a free slot or grows the table, then writes the name chain; see
				// AppendEntryInternal.
				return AppendEntryInternal(entryPath, CancellationToken.None, null);
			}
			finally
			{
				ResetState();
			}
		}

		public override Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			if (entryPath == null) throw new ArgumentNullException("entryPath");

			CheckNone();

			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.AppendingEntry);
				claimed = true;
				return AppendEntryInternal(entryPath, cancellationToken, progress);
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) =>
				{
					if (claimed) ResetState();
					return task.Result;
				}, null, TaskContinuationOptions.ExecuteSynchronously);
		}

		public override byte[] GetBundleAttribute(BundleAttribute bundleAttribute)
		{
			EntryInformation bundleEntryInformation = _bundleEntryInformation;
			if (bundleEntryInformation == null)
			{
				throw new InvalidOperationException("_bundleEntryInformation is not initialized");
			}

			CheckNoneAndChangeState(DataStreamV1State.GettingBundleAttribute);
			try
			{
				byte[] attribute;
				// The bundle attribute picks one offset field of the bundle slot, and that whole
				// chain is read; the result is null when nothing was ever stored for it.
				TryReadAttribute(bundleEntryInformation.TableEntryStructure, BundleAttributeToAttribute(bundleAttribute), out attribute, CancellationToken.None, null);
				return attribute;
			}
			finally
			{
				ResetState();
			}
		}

		public override Task<byte[]> GetBundleAttributeAsync(BundleAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			EntryInformation bundleEntryInformation = _bundleEntryInformation;
			if (bundleEntryInformation == null)
			{
				throw new InvalidOperationException("_bundleEntryInformation is not initialized");
			}

			CheckNone();

			// The slot is taken from the bundle entry before the task starts; the task reads with
			// that value.
			TableEntryStructure tableEntryStructure = bundleEntryInformation.TableEntryStructure;
			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.GettingBundleAttribute);
				claimed = true;
				byte[] attribute;
				TryReadAttribute(tableEntryStructure, BundleAttributeToAttribute(bundleAttribute), out attribute, cancellationToken, progress);
				return attribute;
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) =>
				{
					if (claimed) ResetState();
					return task.Result;
				},
					null, TaskContinuationOptions.ExecuteSynchronously);
		}

		public override void SetBundleAttrubute(BundleAttribute bundleAttribute, byte[] attributes)
		{
			if (attributes == null) throw new ArgumentNullException("attributes");

			EntryInformation bundleEntryInformation = _bundleEntryInformation;
			if (bundleEntryInformation == null)
			{
				throw new InvalidOperationException("_bundleEntryInformation is not initialized");
			}

			CheckNoneAndChangeState(DataStreamV1State.SetupBundleAttrubute);
			try
			{
				// An empty array is accepted here: WriteBlockData writes nothing and, when no
				// chain existed, rewrites the slot with its unchanged offset. An existing chain is
				// overwritten from its start.
				WriteBlockData(null, bundleEntryInformation, BundleAttributeToAttribute(bundleAttribute), attributes, 0, attributes.Length, CancellationToken.None, null);
			}
			finally
			{
				ResetState();
			}
		}

		public override Task SetBundleAttrubuteAsync(BundleAttribute bundleAttribute, byte[] attributes, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			if (attributes == null) throw new ArgumentNullException("attributes");
			// Unlike SetBundleAttrubute, an empty array is refused here.
			if (attributes.Length == 0) throw new ArgumentException("attributes must be filled.");

			EntryInformation bundleEntryInformation = _bundleEntryInformation;
			if (bundleEntryInformation == null)
			{
				throw new InvalidOperationException("_bundleEntryInformation is not initialized");
			}

			CheckNone();

			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.SetupBundleAttrubute);
				claimed = true;
				WriteBlockData(null, bundleEntryInformation, BundleAttributeToAttribute(bundleAttribute), attributes, 0, attributes.Length, cancellationToken, progress);
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) => { if (claimed) ResetState(); }, null, TaskContinuationOptions.ExecuteSynchronously);
		}

		public override void SetEntryAttribute(IEntryInformation entryInformation, byte[] attributes)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (attributes == null) throw new ArgumentNullException("attributes");
			if (attributes.Length == 0) throw new ArgumentException("attributes must be filled.");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");

			CheckNoneAndChangeState(DataStreamV1State.SetupEntryAttributes);
			try
			{
				// Overwrites the entry's attribute bytes from the start of its chain, or creates
				// the chain and records its first block in the slot.
				WriteBlockData(null, (EntryInformation)entryInformation, AttributeType.EntryAttributeOrBundlePublicData, attributes, 0, attributes.Length, CancellationToken.None, null);
			}
			finally
			{
				ResetState();
			}
		}

		public override Task SetEntryAttributeAsync(IEntryInformation entryInformation, byte[] attributes, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (attributes == null) throw new ArgumentNullException("attributes");
			if (attributes.Length == 0) throw new ArgumentException("attributes must be filled.");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");

			CheckNone();

			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.SetupEntryAttributes);
				claimed = true;
				WriteBlockData(null, (EntryInformation)entryInformation, AttributeType.EntryAttributeOrBundlePublicData, attributes, 0, attributes.Length, cancellationToken, progress);
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) => { if (claimed) ResetState(); }, null, TaskContinuationOptions.ExecuteSynchronously);
		}

		public override void DeleteEntry(IEntryInformation entryInformation)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");
			// The slot is rewritten in place at this stream offset, so a negative value cannot
			// address a slot.
			if (((EntryInformation)entryInformation).EntryInformationStreamOffset < 0) throw new ArgumentException("entryInformation содержит недопустимое значение.");

			CheckNoneAndChangeState(DataStreamV1State.DeletingEntry);
			try
			{
				// Only the slot is replaced by a fresh Deleted structure; the entry's block chains
				// stay in the stream, and AppendEntry can later reuse the slot.
				var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.Deleted);
				_dataSource.WriteTableEntryStructure(tableEntryStructure, ((EntryInformation)entryInformation).EntryInformationStreamOffset);
			}
			finally
			{
				ResetState();
			}
		}

		public override Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			if (entryInformation == null) throw new ArgumentNullException("entryInformation");
			if (!(entryInformation is EntryInformation)) throw new ArgumentException("Неверно представлен тип entryInformation.");

			CheckNone();

			var claimed = false;
			return Task.Factory.StartNew(() =>
			{
				CheckNoneAndChangeState(DataStreamV1State.DeletingEntry);
				claimed = true;
				var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.Deleted);
				_dataSource.WriteTableEntryStructure(tableEntryStructure, ((EntryInformation)entryInformation).EntryInformationStreamOffset);
			}, TaskCreationOptions.LongRunning)
				.ContinueWith((task, o) =>
				{
					if (claimed) ResetState();
					if (progress != null)
					{
						// Progress gets a single default report once the work ends.
						progress.Report(default(OperationProgressDescription));
					}
				}, null, TaskContinuationOptions.ExecuteSynchronously);
		}

		protected internal override void LoadBundle(long position)
		{
			if (position < 0) throw new ArgumentOutOfRangeException("position", "position must be positive or zero value.");

			_offsetToStream = position;
			// Scans only the first table block (a count of 1 gives one block) for the first valid
			// System slot, and gives it an empty path instead of reading a name chain.
			IEntryInformation[] entryTable = ReadEntryInformation(new Seekable(_offsetToStream), 0, 1, structure => structure.Flags == TableEntryStructure.BundleEntryFlag.System, structure => string.Empty, CancellationToken.None, null);
			// No such slot means the bytes at position are not a table in this format.
			if (entryTable.Length == 0)
			{
				throw new InvalidDataException("Информация о bundle не прочитана. Данные имеют неверный формат.");
			}
			_bundleEntryInformation = (EntryInformation)entryTable[0];
		}

		protected internal override void InitializeNewBundle(long position)
		{
			if (position < 0) throw new ArgumentOutOfRangeException("position", "position must be positive or zero value.");

			_offsetToStream = position;

			var bundleTableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.System);
			// The bundle slot's EntryData offset points back at the table itself; LoadEntryTable
			// relies on this to tell the bundle slot apart from entries.
			bundleTableEntryStructure.SetOffsetFor(AttributeType.EntryData, _offsetToStream);

			long firstEntryOffset;
			// Writes one 128-slot region, the bundle slot first and 127 Deleted ones after it.
			// With position at the stream end, the block header lands at position, and
			// firstEntryOffset, where the bundle slot is stored, is position plus
			// BlockStructure.SizeOf.
			AppendEmptyEntryTable(null, position, new[] { bundleTableEntryStructure }, out firstEntryOffset);

			_bundleEntryInformation = new EntryInformation(bundleTableEntryStructure, firstEntryOffset, string.Empty);
		}

		/// <summary>
		/// Close only suppresses finalization of DataSource; the wrapped stream is left open.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!disposing) return;

			_dataSource.Close();
		}

		private IEntryInformation AppendEntryInternal(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			// The name is encoded before the table is touched, with the same key and encoding
			// ReadEntryInformation decodes with.
			bool needEncryptPath = _cryptKeyForPath != null && _cryptKeyForPath.Length != 0;
			byte[] entryPathInBytes;
			using (var cryptographyManager = new CryptographyManager(_cryptKeyForPath, needEncryptPath ? CryptographyManager.Mode.WithCryptography : CryptographyManager.Mode.WithoutCryptography, Encoding.Default))
			{
				entryPathInBytes = cryptographyManager.GetBytes(entryPath);
			}
			var tableEntryStructure = new TableEntryStructure(TableEntryStructure.BundleEntryFlag.ExistsFile);

			var seekable = new Seekable(_offsetToStream);

			// Looks for the first free (Deleted) slot in every block of the table chain, so that an
			// existing slot is reused before the table grows. The walk leaves seekable at the end
			// of the last table block, where a new region is linked.
			IEntryInformation[] entryInformations = ReadEntryInformation(seekable, 0, null, structure => structure.Flags == TableEntryStructure.BundleEntryFlag.Deleted, structure => string.Empty, cancellationToken, null);

			// On cancellation only reads have happened so far, so returning null leaves the table
			// as it was.
			if (cancellationToken.IsCancellationRequested)
			{
				return null;
			}

			// Besides serializing, ToBytes allocates the offsets array in this local struct.
			// EntryInformation later copies the struct, and the copies share that array, so
			// offsets set afterwards through EntryInformation.TableEntryStructure reach the same
			// array. This call must therefore stay before the struct is copied.
			byte[] tableEntryStructureInBytes = tableEntryStructure.ToBytes();

			long offsetData;

			if (entryInformations.Length != 0)
			{
				// The lowest free slot found is overwritten in place with the new ExistsFile
				// structure, and its stream offset becomes the entry's slot offset.
				offsetData = ((EntryInformation)entryInformations.FirstOrDefault()).EntryInformationStreamOffset;
				_dataSource.WriteTableEntryStructure(tableEntryStructure, offsetData);
			}
			else
			{
				// Если свободного места в таблице записей не найдено - создаем область для 128 новых записей
				long firstEntryOffset;
				// seekable sits at the end of the last table block, so the 128 Deleted slots
				// either extend that block in place or go into a new block linked after it.
				// WriteBlockData pushes the cursor before it appends.
				AppendEmptyEntryTable(seekable, seekable.DataBlockOffset, null, out firstEntryOffset);
				// Restores the cursor to the end of the old table data, which is where the new
				// region begins.
				seekable.PopPosition();

				// Writing from that position overwrites the region's first Deleted slot with the
				// new entry, and offsetData receives its stream offset. In the linked-block case
				// the old last block has no room left, so the write moves into the new block at
				// offset 0.
				WriteBlockData(seekable, seekable.DataBlockOffset, tableEntryStructureInBytes, 0, tableEntryStructureInBytes.Length, out offsetData, CancellationToken.None, progress);
			}

			// The path is kept unencoded here. The name chain written next is new, so
			// WriteBlockData stores its start in the slot; an empty encoded name writes nothing
			// and leaves the name offset at 0.
			var entryInformation = new EntryInformation(tableEntryStructure, offsetData, entryPath);

			// Всегда записываем имя файла, если оно отсутствует
			WriteBlockData(null, entryInformation, AttributeType.EntryNameOrBundlePrivateData, entryPathInBytes, 0, entryPathInBytes.Length, CancellationToken.None, progress);

			if (progress != null)
			{
				progress.Report(default(OperationProgressDescription));
			}

			return entryInformation;
		}

		private byte[] GetEntryAttributeInternal(EntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			TableEntryStructure tableEntryStructure = entryInformation.TableEntryStructure;

			byte[] attribute;
			TryReadAttribute(tableEntryStructure, AttributeType.EntryAttributeOrBundlePublicData, out attribute, cancellationToken, progress);

			return attribute;
		}

		/// <summary>
		/// Checks without claiming, so the state may change right after it returns.
		/// </summary>
		private void CheckNone()
		{
			CheckState(DataStreamV1State.None);
		}

		private void CheckNoneAndChangeState(DataStreamV1State newState)
		{
			// Atomically moves None to newState; any other current state is left as it is and
			// reported in the exception.
			var prevState = (DataStreamV1State)Interlocked.CompareExchange(ref _state, (int)newState, (int)DataStreamV1State.None);
			if (prevState != DataStreamV1State.None)
			{
				throw new InvalidOperationException(string.Format("Необходимо дождаться завершения выполняемой операции. Текущее состояние: {0}", prevState));
			}
		}

		private void CheckState(DataStreamV1State state)
		{
			// A CompareExchange against int.MinValue, which no state uses, never swaps, so it acts
			// as an atomic read of _state.
			int stateOld = Interlocked.CompareExchange(ref _state, _state, int.MinValue);
			if (stateOld != (int)state)
			{
				throw new InvalidOperationException(string.Format("Необходимо дождаться завершения выполняемой операции. Текущее состояние: {0}", stateOld));
			}
		}

		private void ResetState()
		{
			// Sets None unconditionally, so only the caller that claimed the state may call it;
			// the sync methods ensure this by claiming before their try block.
			Interlocked.Exchange(ref _state, (int)DataStreamV1State.None);
		}

		/// <summary>
		/// Rejects slots whose flag byte is not exactly one defined BundleEntryFlag value, or whose
		/// EntryData, name or attribute offset lies outside [0, stream size). The BundleSystemData
		/// offset is not checked. A fresh Deleted slot, with all offsets 0, passes whenever the
		/// stream is not empty.
		/// </summary>
		private static bool IsCorrect(DataSource dataSource, TableEntryStructure tableEntryStructure)
		{
			long dataSourceSize = dataSource.Size;

			if (!Enum.IsDefined(typeof(TableEntryStructure.BundleEntryFlag), tableEntryStructure.Flags))
			{
				return false;
			}

			long entryDataOffset = tableEntryStructure.GetOffsetFor(AttributeType.EntryData);
			if (entryDataOffset < 0L || entryDataOffset >= dataSourceSize)
			{
				return false;
			}

			long dataAttributeOffset = tableEntryStructure.GetOffsetFor(AttributeType.EntryAttributeOrBundlePublicData);
			if (dataAttributeOffset < 0L || dataAttributeOffset >= dataSourceSize)
			{
				return false;
			}

			long dataNameOffset = tableEntryStructure.GetOffsetFor(AttributeType.EntryNameOrBundlePrivateData);
			if (dataNameOffset < 0L || dataNameOffset >= dataSourceSize)
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// The bundle slot reuses an entry's offset fields: Private shares the name field, Public
		/// the attribute field, and System uses the fourth field.
		/// </summary>
		private static AttributeType BundleAttributeToAttribute(BundleAttribute bundleAttribute)
		{
			switch (bundleAttribute)
			{
				case BundleAttribute.Private:
					return AttributeType.EntryNameOrBundlePrivateData;
				case BundleAttribute.Public:
					return AttributeType.EntryAttributeOrBundlePublicData;
				case BundleAttribute.System:
					return AttributeType.BundleSystemData;
				default:
					throw new ArgumentOutOfRangeException("bundleAttribute", bundleAttribute, null);
			}
		}

		/// <summary>
		/// Builds a 128-slot region with the given structures first and the rest Deleted, for
		/// example one bundle slot plus 127 Deleted ones. More than 128 given structures make
		/// Enumerable.Range throw for a negative count.
		/// </summary>
		private void AppendEmptyEntryTable(Seekable seekable, long startBlockOffset, TableEntryStructure[] appendTableEntryStructures, out long firstEntryOffset)
		{
			int structureZeroCount = BundleFileEntriesCapacity - (appendTableEntryStructures == null ? 0 : appendTableEntryStructures.Length);
			TableEntryStructure[] entryTable = (appendTableEntryStructures ?? Enumerable.Empty<TableEntryStructure>()).
																Concat(Enumerable.Range(0, structureZeroCount).Select(index => new TableEntryStructure(TableEntryStructure.BundleEntryFlag.Deleted))).
																ToArray();
			WriteEntryTable(seekable, startBlockOffset, entryTable, out firstEntryOffset);
		}

		/// <summary>
		/// Serializes slots back to back at SizeOf (48 bytes) each, so slot i sits i × 48 bytes
		/// into the written data; firstEntryOffset is the stream offset where the first byte lands.
		/// </summary>
		private void WriteEntryTable(Seekable seekable, long startBlockOffset, TableEntryStructure[] tableEntryStructureList, out long firstEntryOffset)
		{
			var buffer = new byte[TableEntryStructure.SizeOf * tableEntryStructureList.Length];
			var offset = 0;
			foreach (TableEntryStructure tableEntryStructure in tableEntryStructureList)
			{
				tableEntryStructure.GetBytes(ref buffer, offset);
				offset += TableEntryStructure.SizeOf;
			}
			WriteBlockData(seekable, startBlockOffset, buffer, 0, buffer.Length, out firstEntryOffset, CancellationToken.None, null);
		}

		/// <summary>
		/// Changes the offset in the shared offsets array, then rewrites the whole slot at its
		/// stream offset.
		/// </summary>
		private void WriteAndChangeTableEntryStructure(EntryInformation entryInformation, AttributeType attributeType, long newOffset)
		{
			entryInformation.TableEntryStructure.SetOffsetFor(attributeType, newOffset);
			_dataSource.WriteTableEntryStructure(entryInformation.TableEntryStructure, entryInformation.EntryInformationStreamOffset);
		}

		/// <summary>
		/// Rewrites a block header in the stream and in the cache together; the BlockInformation
		/// passed in still holds the old values.
		/// </summary>
		private void WriteAndChangeBlockStructure(BlockInformation blockInformation, long newNextBlockOffset, long newSize)
		{
			long offset = blockInformation.BlockOffset;
			var off = new BlockStructure(newSize, newNextBlockOffset);
			_dataSource.WriteBundleBlock(offset, off);
			_blockCollection.ChangeBlock(offset, off);
		}

		private void WriteBlockData(Seekable seekable, EntryInformation entryInformation, AttributeType attributeType, byte[] buffer, long bufferOffset, long count, CancellationToken cancellationToken,
			IProgress<ITransferProgressDescription> progress)
		{
			// A cursor that has a block decides where writing starts; otherwise it starts at the
			// attribute's chain taken from the slot, where 0 or less means there is no chain yet.
			long startBlockOffset = seekable != null && seekable.DataBlockOffset > 0 ? seekable.DataBlockOffset : entryInformation.TableEntryStructure.GetOffsetFor(attributeType);
			bool exists = startBlockOffset > 0L;

			long bytesWritten;
			WriteBlockData(seekable, ref startBlockOffset, buffer, bufferOffset, count, out bytesWritten, cancellationToken, progress);

			if (!exists)
			{
				// Необходимо записать начало данных в структуру записи
				WriteAndChangeTableEntryStructure(entryInformation, attributeType, startBlockOffset);
			}
		}

		/// <summary>
		/// Overload for callers that do not need the new chain start handed back.
		/// </summary>
		private void WriteBlockData(Seekable seekable, long startBlockOffset, byte[] buffer, long bufferOffset, long count, out long beginDataOffset,
			CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			WriteBlockData(seekable, ref startBlockOffset, buffer, bufferOffset, count, out beginDataOffset, cancellationToken, progress);
		}

		/// <summary>
		/// Writes count bytes along the chain from startBlockOffset. Existing blocks are
		/// overwritten in place, the first one from the cursor's offset within it, until the input
		/// runs out. Any remaining bytes either grow the last block in place or go into a new
		/// appended block linked from it; with no chain at all, the new block becomes
		/// startBlockOffset. The chain is never shortened, so data shorter than the chain leaves
		/// the later bytes as they were. beginDataOffset is the stream offset of the first byte
		/// written.
		/// </summary>
		private void WriteBlockData(Seekable seekable, ref long startBlockOffset, byte[] buffer, long bufferOffset, long count, out long beginDataOffset,
			CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			// Nothing to write: no block is created and startBlockOffset keeps the value passed
			// in.
			if (count == 0)
			{
				beginDataOffset = -1;
				return;
			}

			beginDataOffset = -1;
			// Only the first block is entered at the cursor's offset; the code below enters every
			// later block at 0.
			long dataOffsetInBlock = (seekable == null ? 0 : seekable.DataOffsetInBlock);

			using (var inputBuffer = new MemoryStream(buffer, (int)bufferOffset, (int)count))
			{
				BlockInformation lastBlock = null;
				long currentTransferredBytes = 0;

				if (startBlockOffset > 0)
				{
					foreach (BlockInformation block in _blockCollection.Enumerate(startBlockOffset))
					{
						lastBlock = block;

						// Data starts right after the 16-byte header, so a block at 1000 with an
						// in-block offset of 10 is written from 1026; size is the room left in
						// that block.
						long writePositionInDataSource = block.BlockOffsetEnd + dataOffsetInBlock;
						long size = block.Size - dataOffsetInBlock;
						if (size > 0)
						{
							if (seekable != null)
							{
								// Records where this block's write begins before the cursor moves
								// on.
								seekable.SetPrevious(block.BlockOffset, seekable.DataOffset, dataOffsetInBlock, writePositionInDataSource);
							}

							long transferredBytes = _dataSource.WriteData(writePositionInDataSource, inputBuffer, size,
								progress == null
									? null as DataStream.ReadWriteByteCallback
									: (transferred, bytes) =>
									{
										// currentTransferredBytes is captured by reference and
										// grows between blocks, so each report counts bytes from
										// earlier blocks too.
										progress.Report(new TransferProgressDescription(currentTransferredBytes + transferred, count));
									});
							currentTransferredBytes += transferredBytes;

							// Only the first byte written sets beginDataOffset.
							if (beginDataOffset == -1)
							{
								beginDataOffset = writePositionInDataSource;
							}

							if (seekable != null)
							{
								seekable.SetDataPosition(seekable.DataOffset + transferredBytes, dataOffsetInBlock + transferredBytes, writePositionInDataSource + transferredBytes);
							}
						}

						// Blocks after the first are entered at their start.
						dataOffsetInBlock = 0;

						// Stops once the whole input is consumed, or on cancellation.
						if (inputBuffer.Position == inputBuffer.Length || cancellationToken.IsCancellationRequested)
						{
							break;
						}

						dataOffsetInBlock = 0;
					}
				}

				// Set when the walk visited at least one block.
				bool existsBlock = lastBlock != null;

				if (inputBuffer.Position < inputBuffer.Length)
				{
					long countForWrite = inputBuffer.Length - inputBuffer.Position;

					// Eof reports whether the shared stream position, wherever the last DataSource
					// call left it, is at or past the end. The appended bytes land at the stream
					// end and are counted into lastBlock's size, which keeps that block's data
					// contiguous only when its data already ended at the stream end.
					if (_dataSource.Eof && existsBlock) // Changeable block
					{
						if (seekable != null)
						{
							seekable.PushPosition();
						}

						// AppendData reports the position before its seek to the end as
						// beginDataOffset; because Eof held, that position is the end itself.
						_dataSource.AppendData(inputBuffer, countForWrite, out beginDataOffset);

						if (seekable != null)
						{
							seekable.SetPosition(seekable.DataOffset + countForWrite, lastBlock.BlockOffset, seekable.DataOffsetInBlock + countForWrite,
								seekable.StreamDataOffset + countForWrite);
						}

						// Grows the last block by the appended bytes and keeps it as the end of
						// the chain.
						WriteAndChangeBlockStructure(lastBlock, 0, countForWrite + lastBlock.Size);
					}
					else
					{
						if (seekable != null)
						{
							seekable.PushPosition();
						}

						var newBlock = new BlockStructure(countForWrite, 0);
						long newBlockOffset;
						// The new header goes at the stream end and its data follows right after,
						// so beginDataOffset becomes the position just past that header.
						_dataSource.AppendBundleBlock(newBlock, out newBlockOffset);
						_blockCollection.AddBlockToCache(newBlockOffset, newBlock);

						_dataSource.AppendData(inputBuffer, countForWrite, out beginDataOffset);

						// No chain existed, so the new block starts it; the entry-level overload
						// then stores this offset in the slot.
						if (startBlockOffset <= 0)
						{
							startBlockOffset = newBlockOffset;
						}

						if (seekable != null)
						{
							seekable.SetPosition(seekable.DataOffset + countForWrite, newBlockOffset, countForWrite, newBlockOffset + BlockStructure.SizeOf + countForWrite);
						}

						if (existsBlock)
						{
							// Links the old last block to the new one and keeps its size.
							WriteAndChangeBlockStructure(lastBlock, newBlockOffset, lastBlock.Size);
						}
					}
				}
			}
		}

		private void Flush()
		{
			_dataSource.Flush();
		}

		/// <summary>
		/// Reads the table chain through seekable and parses the bytes into consecutive 48-byte
		/// slots. Each ReadBlockData call continues from where the cursor stopped, and the loop
		/// ends when a call reads nothing. With a count, each call covers ceil(count / 128) blocks,
		/// for example one block for a count of 1; without a count, each call covers the rest of
		/// the chain.
		/// </summary>
		private IEnumerable<TableEntryStructure> EnumerateEntryDescription(Seekable seekable, int? countOfEntryDescription)
		{
			if (seekable == null)
			{
				throw new ArgumentNullException("seekable");
			}
			// A null count passes this check, because lifted comparisons with null are false.
			if (countOfEntryDescription <= 0)
			{
				throw new ArgumentOutOfRangeException("countOfEntryDescription", "countOfEntryDescription must be great then 0");
			}

			byte[] buffer;
			long readBytes;
			while ((readBytes = ReadBlockData(seekable, out buffer, countOfEntryDescription == null ? (int?)null : (int)Math.Ceiling(countOfEntryDescription.Value / (BundleFileEntriesCapacity / 1f)))) > 0)
			{
				TableEntryStructure[] parseResult = SpecialStructureConverter.FromBytes<TableEntryStructure>(buffer, (int)readBytes, TableEntryStructure.SizeOf);
				foreach (TableEntryStructure tableEntryStructure in parseResult)
				{
					yield return tableEntryStructure;
				}
			}
		}

		/// <summary>
		/// Skips raw slot 0 and gives an empty path to the slot whose EntryData points at the table
		/// start; every other matching slot has its name read from its name chain.
		/// </summary>
		private IEntryInformation[] LoadEntryTable(long offsetOfFirstEntryTableBlock, Predicate<TableEntryStructure> searchPredicate, CancellationToken cancellationToken,
			IProgress<IDataItemDescription<IEntryInformation>> progress)
		{
			return ReadEntryInformation(new Seekable(offsetOfFirstEntryTableBlock), 1, null, searchPredicate,
				structure => structure.GetOffsetFor(AttributeType.EntryData) == offsetOfFirstEntryTableBlock ? string.Empty : null,
				cancellationToken, progress);
		}

		/// <summary>
		/// Returns false with data null when the slot has no chain (offset 0 or less). Otherwise
		/// reads the whole chain into a new array; a chain that yields no bytes throws
		/// InvalidDataException.
		/// </summary>
		private bool TryReadAttribute(TableEntryStructure tableEntryStructure, AttributeType attribute, out byte[] data, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			Contract.Result<bool>();
			data = null;
			long offset = tableEntryStructure.GetOffsetFor(attribute);
			if (offset <= 0)
			{
				return false;
			}

			if (ReadBlockData(null, offset, ref data, 0, null, null, cancellationToken, progress) == 0)
			{
				throw new InvalidDataException("Неожиданное завершение потока. Невозможно прочитать данные.");
			}
			return true;
		}

		/// <summary>
		/// Collects EntryInformation for slots from raw index from onwards that pass IsCorrect and
		/// searchPredicate, at most countEntryInformation of them, and stops early on cancellation.
		/// Paths come from getPathCallback; when it returns null they come from the decoded name
		/// chain, and they stay null if the slot has no name chain.
		/// </summary>
		private IEntryInformation[] ReadEntryInformation(Seekable seekable, int from, int? countEntryInformation, Predicate<TableEntryStructure> searchPredicate,
			Func<TableEntryStructure, string> getPathCallback, CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
		{
			var entryInformationList = new List<IEntryInformation>();

			bool needDecryptPath = _cryptKeyForPath != null && _cryptKeyForPath.Length != 0;
			using (var cryptographyManager = new CryptographyManager(_cryptKeyForPath, needDecryptPath ? CryptographyManager.Mode.WithCryptography : CryptographyManager.Mode.WithoutCryptography, Encoding.Default))
			{
				// Skip runs before the validity filter, so from counts raw slots, including
				// invalid ones. Take limits only matching slots. rawIndex follows the slot being
				// handled, so its stream offset can be found in the table chain.
				long tableStartBlockOffset = seekable.DataBlockOffset;
				// Starts at -1 so that the first slot counts as index 0. Because these LINQ
				// operators pass items on one at a time, rawIndex still names the current slot
				// while the foreach body runs.
				int rawIndex = -1;
				var entryInformationEnumerable = EnumerateEntryDescription(seekable, countEntryInformation)
					.Select(t => { rawIndex++; return t; })
					.Skip(from)
					.Where(t => IsCorrect(_dataSource, t) && (searchPredicate == null || searchPredicate(t)))
					.Take(countEntryInformation ?? Int32.MaxValue)
					.TakeWhile(s => !cancellationToken.IsCancellationRequested);
				int progressCount = 0;
				foreach (TableEntryStructure tableEntryStructure in entryInformationEnumerable)
				{
					string path = getPathCallback == null ? null : getPathCallback(tableEntryStructure);
					if (path == null)
					{
						byte[] nameData;
						if (TryReadAttribute(tableEntryStructure, AttributeType.EntryNameOrBundlePrivateData, out nameData, cancellationToken, null))
						{
							path = cryptographyManager.GetString(nameData);
						}
					}

					// Turns the raw index into a stream offset through the table chain's prefix
					// sums. With two 128-slot blocks, raw index 130 lies 130 × 48 = 6240 bytes in,
					// which is 96 bytes into the second block. The table chain is walked again for
					// each slot returned.
					GetForwardOffset(rawIndex * (long)TableEntryStructure.SizeOf, BlockGetBundleBlockSeekInfoFor(_blockCollection, tableStartBlockOffset), out _, out _, out long slotStreamOffset);
					var entryInformation = new EntryInformation(tableEntryStructure, slotStreamOffset, path);
					entryInformationList.Add(entryInformation);

					if (!cancellationToken.IsCancellationRequested && progress != null)
					{
						// Total is -1 when no count was asked for.
						progress.Report(new DataItemDescription<IEntryInformation>(entryInformation, progressCount, countEntryInformation ?? -1));
					}

					progressCount++;
				}
			}

			return entryInformationList.ToArray();
		}

		/// <summary>
		/// Reads from the cursor's block to the end of the chain, or across enumerateBlockCount
		/// blocks, into a new array and moves the cursor along.
		/// </summary>
		private long ReadBlockData(Seekable seekable, out byte[] buffer, int? enumerateBlockCount)
		{
			buffer = null;
			return ReadBlockData(seekable, seekable.DataBlockOffset, ref buffer, 0, null, enumerateBlockCount, CancellationToken.None, null);
		}

		/// <summary>
		/// Copies chain data from startBlockOffset into buffer at bufferOffset, entering the first
		/// block at the cursor's offset. When readAll is true (a buffer or a count was given) it
		/// aims for exactly toRead bytes; for example a 10-byte buffer with bufferOffset 4 and
		/// count 100 gives toRead 6. Otherwise every block is read into a growing stream and buffer
		/// is set to the result. Returns the number of bytes copied.
		/// </summary>
		private long ReadBlockData(Seekable seekable, long startBlockOffset, ref byte[] buffer, long bufferOffset, long? count, int? enumerateBlockCount, CancellationToken cancellationToken,
			IProgress<ITransferProgressDescription> progress)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return 0;
			}

			// toRead is the smaller of the buffer room after bufferOffset and count when both are given. It stays -1
			// when neither is given, and then the whole chain is read into a growing stream.
			long toRead = -1;
			bool haveBuffer = buffer != null;
			bool needRead = count.HasValue;
			bool readAll = true;
			if (haveBuffer && needRead)
			{
				toRead = Math.Min(buffer.Length - bufferOffset, count.Value);
			}
			else if (needRead)
			{
				toRead = count.Value;
			}
			else if (haveBuffer)
			{
				toRead = buffer.Length;
			}
			else
			{
				readAll = false;
			}

			// A zero-byte target, such as count 0, returns before the chain is touched.
			if (readAll && toRead == 0)
			{
				return 0;
			}

			long readBytes = 0;
			long leftBytesToRead = toRead;

			long dataOffsetInBlock = seekable == null ? 0 : seekable.DataOffsetInBlock;

			// A given buffer is wrapped as it is and cannot grow; without one the memory stream
			// expands as needed.
			using (var memoryStream = haveBuffer ? new MemoryStream(buffer) : new MemoryStream())
			{
				if (readAll)
				{
					// Length marks the end of the wanted range, so reaching it is what ends a
					// bounded read.
					memoryStream.SetLength(bufferOffset + leftBytesToRead);
				}
				memoryStream.Seek(bufferOffset, SeekOrigin.Begin);

				bool dataFinished = false;
				foreach (BlockInformation block in _blockCollection.Enumerate(startBlockOffset).Take(enumerateBlockCount ?? Int32.MaxValue))
				{
					if (seekable != null)
					{
						// The cursor moves to each block before the dataFinished check; this is
						// how a finished read can leave the cursor at the start of the next block.
						seekable.SetBlockPosition(block.BlockOffset, dataOffsetInBlock);
					}

					if (dataFinished)
					{
						break;
					}

					long dataOffset = block.BlockOffsetEnd + dataOffsetInBlock;
					long dataSize = block.Size - dataOffsetInBlock;
					if (dataSize > 0)
					{
						// Reads the least of what the block holds, the room left in the target and
						// the bytes still wanted; an unbounded read takes the whole block.
						long bytesToRead = readAll ? Math.Min(Math.Min(dataSize, memoryStream.Length - memoryStream.Position), leftBytesToRead) : dataSize;

						if (seekable != null)
						{
							seekable.SetPrevious(block.BlockOffset, seekable.DataOffset, dataOffsetInBlock, dataOffset);
						}

						long currentTransferredBytes = readBytes;
						long transferredBytes = _dataSource.ReadData(dataOffset, memoryStream, bytesToRead,
							progress == null
								? null as DataStream.ReadWriteByteCallback
								: (transferred, bytes) =>
								{
									// Total is toRead, or for an unbounded read the bytes done so
									// far plus this block's.
									progress.Report(new TransferProgressDescription(currentTransferredBytes + transferred, toRead == -1 ? currentTransferredBytes + bytesToRead : toRead));
								});
						readBytes += transferredBytes;

						if (readAll)
						{
							leftBytesToRead -= transferredBytes;
						}

						if (seekable != null)
						{
							seekable.SetDataPosition(seekable.DataOffset + transferredBytes, dataOffsetInBlock + transferredBytes, dataOffset + transferredBytes);
						}

						// A short copy means the stream ended early, so reading stops.
						if (transferredBytes != bytesToRead)
						{
							break;
						}
					}

					dataOffsetInBlock = 0;

					// When the target is full or the read is cancelled: without a cursor, stop at
					// once; with one, stop inside this block unless it was consumed to its end, in
					// which case one more pass moves the cursor to the next block and then stops.
					if (cancellationToken.IsCancellationRequested || readAll && memoryStream.Position == memoryStream.Length)
					{
						if (seekable == null)
						{
							break;
						}
						dataFinished = true;
						if (seekable.DataOffsetInBlock != block.Size)
						{
							break;
						}
					}
					else
					{
						dataOffsetInBlock = 0;
					}
				}

				if (cancellationToken.IsCancellationRequested)
				{
					// Cuts the result down to the bytes actually read.
					memoryStream.SetLength(readBytes);
				}

				// Only a caller without a buffer receives the new array; a given buffer was filled
				// in place.
				if (buffer == null)
				{
					memoryStream.Position = 0;
					buffer = memoryStream.ToArray();
				}

				return readBytes;
			}
		}

		/// <summary>
		/// Shared empty arrays for the seek info of an attribute that has no chain.
		/// </summary>
		private static readonly long[] EmptyLongArray = new long[0];
		private static readonly BlockInformation[] EmptyBlockInformationArray = new BlockInformation[0];

		/// <summary>
		/// Seek info for one attribute's chain; an offset of 0 or less gives empty info with Count
		/// 0, whose data length reads as 0.
		/// </summary>
		private static BlockSeekInformation BlockGetBundleBlockSeekInfoFor(BlockCollection blockCollection, EntryInformation entryInformation, AttributeType attribute)
		{
			if (entryInformation == null)
			{
				throw new ArgumentNullException("entryInformation");
			}

			long offset = entryInformation.TableEntryStructure.GetOffsetFor(attribute);
			if (offset <= 0L)
			{
				return new BlockSeekInformation(EmptyLongArray, EmptyBlockInformationArray);
			}

			return BlockGetBundleBlockSeekInfoFor(blockCollection, offset);
		}

		/// <summary>
		/// Builds prefix sums over the chain: for block sizes 100 and 50 the lengths are [0, 100,
		/// 150] and the blocks [b0, b1, null]. The trailing total paired with a null block lets a
		/// search find the end of the data.
		/// </summary>
		private static BlockSeekInformation BlockGetBundleBlockSeekInfoFor(BlockCollection blockCollection, long startBlockOffset)
		{
			if (blockCollection == null)
			{
				throw new ArgumentNullException("blockCollection");
			}

			var lengthToBlock = new List<long>();
			var blockList = new List<BlockInformation>();
			long offsetFromBegin = 0;
			foreach (BlockInformation block in blockCollection.Enumerate(startBlockOffset))
			{
				lengthToBlock.Add(offsetFromBegin);
				blockList.Add(block);
				offsetFromBegin += block.Size;
			}

			lengthToBlock.Add(offsetFromBegin);
			blockList.Add(null);

			return new BlockSeekInformation(lengthToBlock.ToArray(), blockList.ToArray());
		}

		/// <summary>
		/// Total data length, which is the last prefix sum; 0 for empty info.
		/// </summary>
		private static long BlockGetDataLength(BlockSeekInformation blockSeekInformation)
		{
			if (blockSeekInformation == null)
			{
				throw new ArgumentNullException("blockSeekInformation");
			}

			long[] lengthList = blockSeekInformation.LengthToBlockList;
			return blockSeekInformation.Count == 0 ? 0 : lengthList.Last();
		}

		/// <summary>
		/// Offset of the first block, or 0 when there is no chain; a cursor built on 0 has no block
		/// yet.
		/// </summary>
		private static long BlockGetStartBlockOffset(BlockSeekInformation blockSeekInformation)
		{
			if (blockSeekInformation == null)
			{
				throw new ArgumentNullException("blockSeekInformation");
			}

			return blockSeekInformation.BlockList.Length == 0 ? 0 : blockSeekInformation.BlockList[0].BlockOffset;
		}

		/// <summary>
		/// Backs TableEntryStream.Read. It claims ReadingEntry, so it throws while another
		/// operation runs, then reads up to count bytes into buffer at offset from the cursor's
		/// position and advances the cursor.
		/// </summary>
		private long ReadData(Seekable seekable, BlockSeekInformation blockSeekInformation, byte[] buffer, long offset, long count)
		{
			if (blockSeekInformation == null)
			{
				throw new ArgumentNullException("blockSeekInformation");
			}

			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			if (buffer.Length < offset + count)
			{
				throw new ArgumentException("Invalid buffer length.");
			}

			CheckNoneAndChangeState(DataStreamV1State.ReadingEntry);
			try
			{
				// An attribute without a chain reads 0 bytes.
				if (blockSeekInformation.Count == 0)
				{
					return 0;
				}

				long totalReadedBytes = ReadBlockData(seekable, seekable.DataBlockOffset, ref buffer, offset, count, null, CancellationToken.None, null);

				return totalReadedBytes;
			}
			finally
			{
				ResetState();
			}
		}

		/// <summary>
		/// Backs TableEntryStream.Write. It claims WrittingEntry and writes at the cursor, creating
		/// the chain and recording it in the slot when none exists.
		/// </summary>
		private void WriteData(Seekable seekable, EntryInformation entryInformation, AttributeType attributeType, byte[] buffer, int offset, int count)
		{
			if (buffer == null)
			{
				throw new ArgumentNullException("buffer");
			}

			if (entryInformation == null)
			{
				throw new ArgumentNullException("entryInformation");
			}

			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (count < 0)
			{
				throw new ArgumentOutOfRangeException("count");
			}

			if (buffer.Length < offset + count)
			{
				throw new ArgumentException("Invalid buffer length.");
			}

			CheckNoneAndChangeState(DataStreamV1State.WrittingEntry);
			try
			{
				WriteBlockData(seekable, entryInformation, attributeType, buffer, offset, count, CancellationToken.None, null);
			}
			finally
			{
				ResetState();
			}
		}

		/// <summary>
		/// Turns a logical offset into block, in-block and stream positions through the prefix sums
		/// and moves the cursor there, pushing the old position first.
		/// </summary>
		private static long BlockSeekTo(long offset, SeekOrigin seekOrigin, BlockSeekInformation blockSeekInformation, Seekable seekable)
		{
			if (offset < 0)
			{
				throw new ArgumentOutOfRangeException("offset");
			}

			if (!Enum.IsDefined(typeof(SeekOrigin), seekOrigin))
			{
				throw new InvalidEnumArgumentException("seekOrigin", (int)seekOrigin, typeof(SeekOrigin));
			}

			if (blockSeekInformation == null)
			{
				throw new ArgumentNullException("blockSeekInformation");
			}

			if (seekable == null)
			{
				throw new ArgumentNullException("seekable");
			}

			switch (seekOrigin)
			{
				case SeekOrigin.Begin:
				{
					seekable.PushPosition();
					long dataOffset = GetForwardOffset(offset, blockSeekInformation, out var dataOffsetInBlock, out var blockInformation, out var streamDataOffset);
					seekable.SetPosition(dataOffset, blockInformation.BlockOffset, dataOffsetInBlock, streamDataOffset);
					return dataOffset;
				}
				case SeekOrigin.Current:
				{
					seekable.PushPosition();
					long dataOffset = GetCurrentOffset(offset, seekable.DataOffset, blockSeekInformation, out var dataOffsetInBlock, out var blockInformation, out var streamDataOffset);
					seekable.SetPosition(dataOffset, blockInformation.BlockOffset, dataOffsetInBlock, streamDataOffset);
					return dataOffset;
				}
				case SeekOrigin.End:
				{
					seekable.PushPosition();
					long dataOffset = GetBackwardOffset(offset, blockSeekInformation, out var dataOffsetInBlock, out var blockInformation, out var streamDataOffset);
					seekable.SetPosition(dataOffset, blockInformation.BlockOffset, dataOffsetInBlock, streamDataOffset);
					return dataOffset;
				}
				default:
					throw new ArgumentOutOfRangeException("seekOrigin", seekOrigin, null);
			}
		}

		/// <summary>
		/// Finds the block that holds a logical offset by binary search over the prefix sums. A
		/// miss returns the complement of the insertion point, so -idx - 2 is the block before it:
		/// for sizes 100 and 50 and offset 120, searching [0, 100, 150] gives -3, so block 1 at 20.
		/// An exact hit starts at that block, except the final total, which maps to the end of the
		/// last block. An empty list yields -1 and throws, so seeking in an attribute without a
		/// chain fails.
		/// </summary>
		private static long GetForwardOffset(long offset, BlockSeekInformation blockSeekInformation, out long offsetInBlock, out BlockInformation block, out long streamDataOffset)
		{
			// Offsets past the end are rejected; an offset equal to the length is allowed and
			// lands at the end.
			long dataLength = BlockGetDataLength(blockSeekInformation);
			if (offset > dataLength)
			{
				throw new ArgumentException(string.Format("Смещение {0} не может быть больше длины данных {1}.", offset, dataLength));
			}

			int blockIndex = Array.BinarySearch(blockSeekInformation.LengthToBlockList, offset);
			if (blockIndex < 0)
			{
				if (blockIndex == -1)
				{
					throw new InvalidOperationException("Неверное смещение.");
				}
				blockIndex = checked(0 - blockIndex - 2);
			}
			else if (blockIndex == blockSeekInformation.LengthToBlockList.Length - 1)
			{
				blockIndex = checked(blockIndex - 1);
			}

			block = blockSeekInformation.BlockList[blockIndex];
			long blockOffSetFromBegin = blockSeekInformation.LengthToBlockList[blockIndex];

			offsetInBlock = offset - blockOffSetFromBegin;
			// Adds the header size, since the data follows each block header.
			streamDataOffset = block.BlockOffsetEnd + offsetInBlock;

			return offset;
		}

		/// <summary>
		/// End-relative: total length plus offset. BlockSeekTo rejects negative offsets, so only 0
		/// stays within the data here.
		/// </summary>
		private static long GetBackwardOffset(long offset, BlockSeekInformation blockSeekInformation, out long offsetInBlock, out BlockInformation block, out long streamDataOffset)
		{
			return GetForwardOffset(blockSeekInformation.LengthToBlockList.Last() + offset,
				blockSeekInformation, out offsetInBlock, out block, out streamDataOffset);
		}

		/// <summary>
		/// Current-relative: adds offset to the cursor's logical offset, so only forward moves are
		/// possible.
		/// </summary>
		private static long GetCurrentOffset(long offset, long currentOffsetFromBegin, BlockSeekInformation blockSeekInformation, out long offsetInBlock, out BlockInformation block,
			out long streamDataOffset)
		{
			return GetForwardOffset(currentOffsetFromBegin + offset, blockSeekInformation, out offsetInBlock, out block, out streamDataOffset);
		}

		public class DataStreamV1Factory : DataStreamFactory
		{
			public override DataStream Create(Stream stream, byte[] cryptKeyForPathes)
			{
				return new DataStreamV1(stream, cryptKeyForPathes);
			}
		}

		/// <summary>
		/// Stream view over one attribute chain of an entry. The cursor carries the position; the
		/// seek info and Length are refreshed only at construction and after each Write.
		/// </summary>
		private class TableEntryStream : Stream
		{
			private readonly AttributeType _attribute;
			private readonly DataStreamV1 _dataStream;
			private readonly EntryInformation _entryInformation;
			private readonly Seekable _seekable;
			private BlockSeekInformation _blockSeekInformation;
			private bool _canRead;
			private bool _canWrite;
			private bool _canSeek;
			private long _length;

			public TableEntryStream(EntryInformation entryInformation, DataStreamV1 dataStream, AttributeType attribute, FileAccess fileAccess)
			{
				if (entryInformation == null) throw new ArgumentNullException("entryInformation");
				if (dataStream == null) throw new ArgumentNullException("dataStream");
				if (entryInformation.EntryInformationStreamOffset < 0)
				{
					throw new ArgumentException("EntryInformation.EntryInformationStreamOffset<0");
				}

				_entryInformation = entryInformation;

				_dataStream = dataStream;
				_attribute = attribute;

				GetOrUpdateBundleBlockSeekInfo();

				// The cursor starts at the chain's first block, or at 0 when there is none; the
				// first Write then creates the chain.
				_seekable = new Seekable(BlockGetStartBlockOffset(_blockSeekInformation));

				_canRead = fileAccess.HasFlag(FileAccess.Read);
				_canWrite = fileAccess.HasFlag(FileAccess.Write);
				// Seeking is allowed whenever reading or writing is.
				_canSeek = _canRead || _canWrite;
			}

			public override bool CanRead
			{
				get { return _canRead; }
			}

			public override bool CanSeek
			{
				get { return _canSeek; }
			}

			public override bool CanWrite
			{
				get { return _canWrite; }
			}

			public override long Length
			{
				get
				{
					if (!CanSeek)
					{
						throw new InvalidOperationException(Resources.NotSupported_UnseekableStream);
					}

					return _length;
				}
			}

			public override long Position
			{
				get { return _seekable.DataOffset; }
				set
				{
					if (!CanSeek)
					{
						throw new InvalidOperationException(Resources.NotSupported_UnseekableStream);
					}

					// Setting the current position again skips the seek and leaves the pushed
					// position unchanged.
					if (_seekable.DataOffset == value)
					{
						return;
					}

					Seek(value, SeekOrigin.Begin);
				}
			}

			public override void Flush()
			{
				_dataStream.Flush();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				// Negative offsets are rejected for every origin.
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}
				return BlockSeekTo(offset, origin, _blockSeekInformation, _seekable);
			}

			public override void SetLength(long value)
			{
				throw new NotSupportedException();
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				if (!CanRead)
				{
					throw new InvalidOperationException(Resources.NotSupported_UnreadableStream);
				}

				if (buffer == null)
				{
					throw new ArgumentNullException("buffer");
				}

				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				if (count < 0)
				{
					throw new ArgumentOutOfRangeException("count");
				}

				if (buffer.Length < offset + count)
				{
					throw new ArgumentException(Resources.Buffer_InvalidBufferLength);
				}

				return (int)_dataStream.ReadData(_seekable, _blockSeekInformation, buffer, offset, count);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				if (!CanWrite)
				{
					throw new InvalidOperationException(Resources.NotSupported_UnwritableStream);
				}

				if (buffer == null)
				{
					throw new ArgumentNullException("buffer");
				}

				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				if (count < 0)
				{
					throw new ArgumentOutOfRangeException("count");
				}

				if (buffer.Length < offset + count)
				{
					throw new ArgumentException(Resources.Buffer_InvalidBufferLength);
				}

				_dataStream.WriteData(_seekable, _entryInformation, _attribute, buffer, offset, count);
				// Refreshes the seek info and Length, since the write may have grown a block or
				// added one.
				GetOrUpdateBundleBlockSeekInfo();
			}

			protected override void Dispose(bool disposing)
			{
				try
				{
					// Flush passes through to the underlying stream; the flags are cleared even
					// when it throws.
					if (disposing) Flush();
				}
				finally
				{
					if (disposing)
					{
						_canWrite = false;
						_canRead = false;
						_canSeek = false;
					}
					base.Dispose(disposing);
				}
			}

			private void GetOrUpdateBundleBlockSeekInfo()
			{
				_blockSeekInformation = BlockGetBundleBlockSeekInfoFor(_dataStream._blockCollection, _entryInformation, _attribute);
				_length = BlockGetDataLength(_blockSeekInformation);
			}
		}

		/// <summary>
		/// Progress value for byte transfers; negative values throw.
		/// </summary>
		private struct TransferProgressDescription : ITransferProgressDescription
		{
			private readonly long _currentValue;
			private readonly long _total;

			public TransferProgressDescription(long currentValue, long total)
			{
				if (currentValue < 0) throw new ArgumentOutOfRangeException("currentValue");
				if (total < 0) throw new ArgumentOutOfRangeException("total");

				_currentValue = currentValue;
				_total = total;
			}

			public long CurrentValue
			{
				get
				{
					return _currentValue;
				}
			}

			public long Total
			{
				get
				{
					return _total;
				}
			}
		}

		/// <summary>
		/// Progress value for listed items; Total may be -1 when the count is unknown, as
		/// ReadEntryInformation passes it.
		/// </summary>
		private struct DataItemDescription<T> : IDataItemDescription<T>
		{
			private readonly long _currentValue;
			private readonly T _item;
			private readonly long _total;

			public DataItemDescription(T item, int currentValue, int total)
			{
				_item = item;
				_currentValue = currentValue;
				_total = total;
			}

			public T Item
			{
				get
				{
					return _item;
				}
			}

			public long CurrentValue
			{
				get
				{
					return _currentValue;
				}
			}

			public long Total
			{
				get
				{
					return _total;
				}
			}
		}

		/// <summary>
		/// Each read or write call positions the stream itself inside the same lock, so another
		/// thread's call cannot split one call's seek and transfer. The stream position stays where
		/// the last call left it, and Eof reads that.
		/// </summary>
		private class DataSource : IDisposable
		{
			private readonly Stream _stream;
			private readonly object _readWriteLocker;

			public DataSource(Stream stream)
			{
				_stream = stream;
				_readWriteLocker = new object();
			}

			public long Size
			{
				get
				{
					lock (_readWriteLocker)
					{
						return _stream.Length;
					}
				}
			}

			public bool Eof
			{
				get
				{
					lock (_readWriteLocker)
					{
						return _stream.Position >= _stream.Length;
					}
				}
			}

			public void Dispose()
			{
				Close();
			}

			public long AppendBundleBlock(BlockStructure @struct, out long offset)
			{
				lock (_readWriteLocker)
				{
					// The header goes at the stream end; offset is where it starts.
					_stream.Seek(0, SeekOrigin.End);
					offset = _stream.Position;
					return SpecialStructReadWriter.Write(_stream, @struct);
				}
			}

			public long WriteBundleBlock(long offset, BlockStructure @struct)
			{
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				lock (_readWriteLocker)
				{
					_stream.Position = offset;
					return SpecialStructReadWriter.Write(_stream, @struct);
				}
			}

			public long WriteData(long offset, MemoryStream source, long size, DataStream.ReadWriteByteCallback writeByteCallback)
			{
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				if (size < 0)
				{
					throw new ArgumentOutOfRangeException("size");
				}

				lock (_readWriteLocker)
				{
					_stream.Position = offset;
					return source.CopyStreamTo(_stream, size,
						writeByteCallback == null
							? null as StreamExtensions.CopyStreamCallback
							: ((transferred, bytes) =>
							{
								writeByteCallback(transferred, bytes);
							}));
				}
			}

			public long WriteTableEntryStructure(TableEntryStructure tableEntryStructure, long offset)
			{
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				lock (_readWriteLocker)
				{
					_stream.Position = offset;
					return SpecialStructReadWriter.Write(_stream, tableEntryStructure);
				}
			}

			public long AppendData(MemoryStream source, long size, out long offset)
			{
				if (size < 0)
				{
					throw new ArgumentOutOfRangeException("size");
				}

				lock (_readWriteLocker)
				{
					// offset is taken before the seek to the end, so it is the data start only
					// when the stream already sits at its end, as right after AppendBundleBlock or
					// when Eof held.
					offset = _stream.Position;
					_stream.Seek(0, SeekOrigin.End);
					return source.CopyStreamTo(_stream, size, null);
				}
			}

			public BlockStructure ReadBundleBlockFrom(long offset)
			{
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				lock (_readWriteLocker)
				{
					BlockStructure blockStructure;
					// When TryReadSeek fails, the offset is reported in an InvalidDataException.
					if (!SpecialStructReadWriter.TryReadSeek(_stream, offset, BlockStructure.SizeOf, out blockStructure))
					{
						throw new InvalidDataException(string.Format("Блок по адресу 0x{0:X16} не может быть прочитан, поскольку, данные имеют неверный формат.", offset));
					}
					return blockStructure;
				}
			}

			public long ReadData(long offset, MemoryStream destination, long size, DataStream.ReadWriteByteCallback readByteCallback)
			{
				if (destination == null)
				{
					throw new ArgumentNullException("destination");
				}

				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				if (size < 0)
				{
					throw new ArgumentOutOfRangeException("size");
				}

				lock (_readWriteLocker)
				{
					_stream.Position = offset;
					return _stream.CopyStreamTo(destination, size,
						readByteCallback == null
							? null as StreamExtensions.CopyStreamCallback
							: ((bytesTransferred, expectedBytes) => readByteCallback(bytesTransferred, expectedBytes)));
				}
			}

			public void Seek(long offset)
			{
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}

				lock (_readWriteLocker)
				{
					_stream.Seek(offset, SeekOrigin.Begin);
				}
			}

			public void Flush()
			{
				lock (_readWriteLocker)
				{
					_stream.Flush();
				}
			}

			public void Close()
			{
				// Does not close or dispose the wrapped stream.
				GC.SuppressFinalize(this);
			}
		}

		/// <summary>
		/// Caches block headers by stream offset so repeated chain walks skip stream reads;
		/// AddBlockToCache and ChangeBlock both add or replace an entry.
		/// </summary>
		private class BlockCollection
		{
			private readonly ConcurrentDictionary<long, BlockStructure> _cachedBundleBlocks;
			private readonly DataSource _dataSource;

			public BlockCollection(DataSource dataSource)
			{
				if (dataSource == null) throw new ArgumentNullException("dataSource");

				_cachedBundleBlocks = new ConcurrentDictionary<long, BlockStructure>();
				_dataSource = dataSource;
			}

			public IEnumerable<BlockInformation> Enumerate(long startBlockOffset)
			{
				return new BlockEnumerator(_cachedBundleBlocks, _dataSource, startBlockOffset);
			}

			public void AddBlockToCache(long blockOffset, BlockStructure blockStructure)
			{
				_cachedBundleBlocks.AddOrUpdate(blockOffset, blockStructure, (l, structure) => blockStructure);
			}

			public void ChangeBlock(long blockOffset, BlockStructure newBlockStructure)
			{
				_cachedBundleBlocks.AddOrUpdate(blockOffset, newBlockStructure, (l, structure) => newBlockStructure);
			}

			/// <summary>
			/// Re-enumerable: each GetEnumerator call walks the chain again from the start offset.
			/// </summary>
			private class BlockEnumerator : IEnumerable<BlockInformation>
			{
				private readonly long _startBlockOffset;
				private readonly DataSource _dataSource;
				private readonly ConcurrentDictionary<long, BlockStructure> _cachedBundleBlocks;

				public BlockEnumerator(ConcurrentDictionary<long, BlockStructure> cachedBundleBlocks, DataSource dataSource, long startBlockOffset)
				{
					if (cachedBundleBlocks == null) throw new ArgumentNullException("cachedBundleBlocks");
					if (dataSource == null) throw new ArgumentNullException("dataSource");
					if (startBlockOffset < 0) throw new ArgumentOutOfRangeException("startBlockOffset");

					_dataSource = dataSource;
					_startBlockOffset = startBlockOffset;
					_dataSource = dataSource;
					_cachedBundleBlocks = cachedBundleBlocks;
				}

				public IEnumerator<BlockInformation> GetEnumerator()
				{
					return EnumerateContent(_startBlockOffset);
				}

				System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
				{
					return GetEnumerator();
				}

				/// <summary>
				/// Follows NextBlock links from offset until a header with NextBlock 0 and yields
				/// each block. A revisited offset throws as a cycle, and a link beyond the stream
				/// length or a negative size also throws.
				/// </summary>
				private IEnumerator<BlockInformation> EnumerateContent(long offset)
				{
					var visitedOffsets = new HashSet<long>();
					// After this seek, the first Eof check means offset is at or past the stream
					// end, which yields no blocks; later checks see wherever the caller's reads
					// and writes between items left the stream.
					_dataSource.Seek(offset);
					BlockStructure blockStructure;
					do
					{
						if (_dataSource.Eof)
						{
							yield break;
						}

						if (!visitedOffsets.Add(offset))
						{
							throw new InvalidOperationException("Неверные данные бэндл-блока. Цепочка блоков зациклена.");
						}

						// Cached headers are not read again, so writers must keep the cache
						// current.
						blockStructure = _cachedBundleBlocks.GetOrAdd(offset, offs => _dataSource.ReadBundleBlockFrom(offs));
						if (blockStructure.NextBlock < 0 || blockStructure.NextBlock > _dataSource.Size)
						{
							throw new InvalidOperationException("Неверные данные бэндл-блока. Следующий элемент вышел за пределы потока.");
						}
						if (blockStructure.Size < 0)
						{
							throw new InvalidOperationException("Неверные данные бэндл-блока. Размер блока имеет недопустимое значение.");
						}
						yield return new BlockInformation(blockStructure, offset);
						// NextBlock 0 ends the chain, so no block at stream offset 0 can be linked
						// to.
						if (blockStructure.NextBlock > 0)
						{
							offset = blockStructure.NextBlock;
						}
					}
					while (blockStructure.NextBlock != 0);
				}
			}
		}

		/// <summary>
		/// Which operation currently holds the stream; None means it is free.
		/// </summary>
		private enum DataStreamV1State
		{
			None,
			GettingEntryAttribute,
			GettingEntryList,
			AppendingEntry,
			GettingBundleAttribute,
			SetupBundleAttrubute,
			SetupEntryAttributes,
			DeletingEntry,
			ReadingEntry,
			WrittingEntry
		}

		/// <summary>
		/// One table slot as stored: a flag byte, four 8-byte chain offsets and 15 reserved bytes,
		/// packed to 1 + 32 + 15 = 48 bytes. The offsets array is created lazily, and copies of the
		/// struct share it once it exists.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct TableEntryStructure : ISpecialStructure
		{
			private const int AttributeOffsetCount = 4;
			private const int ReservedFieldsCount = 15;
			private static readonly int _sizeOf = Marshal.SizeOf(typeof(TableEntryStructure));

			[MarshalAs(UnmanagedType.U1)]
			private readonly BundleEntryFlag _flags;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = AttributeOffsetCount)]
			private long[] _offsets;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = ReservedFieldsCount)]
			private byte[] _reserved;

			public static int SizeOf
			{
				get
				{
					return _sizeOf;
				}
			}

			/// <summary>
			/// Defaults to the System flag with no arrays; arrays, when given, must have 4 and 15
			/// elements.
			/// </summary>
			public TableEntryStructure(BundleEntryFlag flag = BundleEntryFlag.System, long[] offsets = null, byte[] reserved = null)
			{
				if (!Enum.IsDefined(typeof(BundleEntryFlag), flag))
				{
					throw new InvalidEnumArgumentException("flag", (int)(byte)flag, typeof(BundleEntryFlag));
				}
				if (offsets != null && offsets.Length != AttributeOffsetCount)
				{
					throw new ArgumentException(string.Format("offsets length must be equal to {0}", AttributeOffsetCount));
				}
				if (reserved != null && reserved.Length != ReservedFieldsCount)
				{
					throw new ArgumentException(string.Format("reserved length must be equal to {0}", ReservedFieldsCount));
				}
				_flags = flag;
				_offsets = offsets;
				_reserved = reserved;
			}

			public BundleEntryFlag Flags
			{
				get
				{
					return _flags;
				}
			}

			private long[] Offsets
			{
				get
				{
					Contract.Result<long[]>();
					// Allocates on first use; on a copy that has no array yet, the new array stays
					// in that copy only.
					return _offsets ?? (_offsets = new long[AttributeOffsetCount]);
				}
			}

			private byte[] Reserved
			{
				get
				{
					Contract.Result<byte[]>();
					return _reserved ?? (_reserved = new byte[ReservedFieldsCount]);
				}
			}

			/// <summary>
			/// Each AttributeType has a fixed index: EntryData 0, name or private 1, attribute or
			/// public 2, system 3.
			/// </summary>
			public void SetOffsetFor(AttributeType attribute, long offset)
			{
				if (!Enum.IsDefined(typeof(AttributeType), attribute))
				{
					throw new InvalidEnumArgumentException("attribute", (int)attribute, typeof(AttributeType));
				}

				switch (attribute)
				{
					case AttributeType.EntryData:
						Offsets[0] = offset;
						break;
					case AttributeType.EntryNameOrBundlePrivateData:
						Offsets[1] = offset;
						break;
					case AttributeType.EntryAttributeOrBundlePublicData:
						Offsets[2] = offset;
						break;
					case AttributeType.BundleSystemData:
						Offsets[3] = offset;
						break;
					default:
						throw new NotSupportedException(string.Format("Attribute code {0} is not supported", (int)attribute));
				}
			}

			public long GetOffsetFor(AttributeType attribute)
			{
				if (!Enum.IsDefined(typeof(AttributeType), attribute))
				{
					throw new InvalidEnumArgumentException("attribute", (int)attribute, typeof(AttributeType));
				}

				switch (attribute)
				{
					case AttributeType.EntryData:
						return Offsets[0];
					case AttributeType.EntryNameOrBundlePrivateData:
						return Offsets[1];
					case AttributeType.EntryAttributeOrBundlePublicData:
						return Offsets[2];
					case AttributeType.BundleSystemData:
						return Offsets[3];
					default:
						throw new NotSupportedException(string.Format("Attribute code {0} is not supported", (int)attribute));
				}
			}

			public override string ToString()
			{
				return base.ToString();
			}

			public byte[] ToBytes()
			{
				byte[] buffer = null;
				GetBytes(ref buffer, 0);
				return buffer;
			}

			/// <summary>
			/// Fills any missing arrays with zeros, then writes SizeOf bytes at offset. A null
			/// buffer is handed on to SpecialStructureConverter, which ToBytes relies on to supply
			/// one.
			/// </summary>
			public int GetBytes(ref byte[] buffer, int offset)
			{
				if (offset < 0)
				{
					throw new ArgumentOutOfRangeException("offset");
				}
				if (buffer != null && buffer.Length < offset + SizeOf)
				{
					throw new ArgumentException("Invalid buffer length.");
				}

				if (_offsets == null)
				{
					_offsets = new long[AttributeOffsetCount];
				}
				if (_reserved == null)
				{
					_reserved = new byte[ReservedFieldsCount];
				}

				return SpecialStructureConverter.GetBytes(this, ref buffer, offset);
			}

			/// <summary>
			/// Slots are matched by equality with a single value, not as bit combinations;
			/// IsCorrect rejects any byte that is not one of these values.
			/// </summary>
			public enum BundleEntryFlag : byte
			{
				System = 0x00
				,
				Deleted = 0x01
				,
				ExistsFile = 0x02
				,
				Encrypted2 = 0x04
				,
				Encrypted3 = 0x08
				,
				Encrypted4 = 0x10
			}
		}

		public enum AttributeType
		{
			EntryData,
			EntryNameOrBundlePrivateData,
			EntryAttributeOrBundlePublicData,
			BundleSystemData
		}

		/// <summary>
		/// Chain block header: the data size and the stream offset of the next block, 0 for none;
		/// 16 bytes, with the data following directly.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		public struct BlockStructure : ISpecialStructure
		{
			private readonly long _size;
			private readonly long _nextBlock;
			private static readonly int _sizeOf = Marshal.SizeOf(typeof(BlockStructure));

			public static int SizeOf
			{
				get
				{
					return _sizeOf;
				}
			}

			public BlockStructure(long size, long nextBlock)
			{
				_size = size;
				_nextBlock = nextBlock;
			}

			public long Size
			{
				get
				{
					return _size;
				}
			}

			public long NextBlock
			{
				get
				{
					return _nextBlock;
				}
			}

			public byte[] ToBytes()
			{
				return SpecialStructureConverter.ToBytes(this);
			}
		}

		/// <summary>
		/// A header together with the stream offset it was read from; BlockOffsetEnd is where the
		/// block's data begins.
		/// </summary>
		public class BlockInformation
		{
			private readonly long _blockOffset;
			private BlockStructure _blockStructure;

			public BlockInformation(BlockStructure blockStructure, long blockOffset)
			{
				if (blockOffset < 0)
				{
					throw new ArgumentOutOfRangeException("blockOffset");
				}
				_blockStructure = blockStructure;
				_blockOffset = blockOffset;
			}

			public long BlockOffset
			{
				get
				{
					return _blockOffset;
				}
			}

			public long BlockOffsetEnd
			{
				get
				{
					return _blockOffset + BlockStructure.SizeOf;
				}
			}

			public long Size
			{
				get
				{
					return _blockStructure.Size;
				}
			}
		}

		/// <summary>
		/// An entry's slot contents, the stream offset of the slot itself (used to rewrite it) and
		/// the path.
		/// </summary>
		private sealed class EntryInformation : IEntryInformation
		{
			private readonly long _entryInformationStreamOffset;
			private readonly string _entryPath;
			private readonly TableEntryStructure _tableEntryStructure;

			public EntryInformation(TableEntryStructure tableEntryStructure, long entryInformationStreamOffset, string entryPath)
			{
				_tableEntryStructure = tableEntryStructure;
				_entryInformationStreamOffset = entryInformationStreamOffset;
				_entryPath = entryPath;
			}

			public TableEntryStructure TableEntryStructure
			{
				get
				{
					return _tableEntryStructure;
				}
			}

			public long EntryInformationStreamOffset
			{
				get
				{
					return _entryInformationStreamOffset;
				}
			}

			public string Path
			{
				get
				{
					return _entryPath;
				}
			}
		}

		/// <summary>
		/// Cursor inside one chain: logical data offset, current block offset, offset within that
		/// block and absolute stream offset. PushPosition and SetPrevious share one saved set, so a
		/// SetPrevious after a push changes what PopPosition restores; PopPosition leaves
		/// StreamDataOffset unchanged.
		/// </summary>
		private class Seekable
		{
			private long _dataBlockOffset;
			private long _dataOffset;
			private long _dataOffsetInBlock;
			private long _previousBlockOffset;
			private long _previousDataOffset;
			private long _previousDataOffsetInBlock;
			private long _previousStreamDataOffset;
			private long _streamDataOffset;

			/// <summary>
			/// Starts at the given block with all offsets 0; a block offset of 0 means no block
			/// yet.
			/// </summary>
			public Seekable(long startBlockOffset)
			{
				if (startBlockOffset < 0)
				{
					throw new ArgumentOutOfRangeException("startBlockOffset");
				}

				_dataBlockOffset = startBlockOffset;
			}

			public long DataBlockOffset
			{
				get
				{
					return _dataBlockOffset;
				}
			}

			public long DataOffsetInBlock
			{
				get
				{
					return _dataOffsetInBlock;
				}
			}

			public long DataOffset
			{
				get { return _dataOffset; }
			}

			public long StreamDataOffset
			{
				get { return _streamDataOffset; }
			}

			public long PreviousStreamDataOffset
			{
				get { return _previousStreamDataOffset; }
			}

			public void SetDataPosition(long dataOffset, long dataOffsetInBlock, long streamDataOffset)
			{
				if (dataOffset < 0)
				{
					throw new ArgumentOutOfRangeException("dataOffset");
				}

				if (dataOffsetInBlock < 0)
				{
					throw new ArgumentOutOfRangeException("dataOffsetInBlock");
				}

				if (streamDataOffset < 0)
				{
					throw new ArgumentOutOfRangeException("streamDataOffset");
				}

				_dataOffset = dataOffset;
				_dataOffsetInBlock = dataOffsetInBlock;
				_streamDataOffset = streamDataOffset;
			}

			/// <summary>
			/// Moves to another block without changing the logical or stream offsets.
			/// </summary>
			public void SetBlockPosition(long blockOffset, long dataOffsetInBlock)
			{
				if (blockOffset < 0)
				{
					throw new ArgumentOutOfRangeException("blockOffset");
				}

				if (dataOffsetInBlock < 0)
				{
					throw new ArgumentOutOfRangeException("dataOffsetInBlock");
				}

				_dataBlockOffset = blockOffset;
				_dataOffsetInBlock = dataOffsetInBlock;
			}

			public void SetPosition(long dataOffset, long blockOffset, long dataOffsetInBlock, long streamDataOffset)
			{
				if (dataOffset < 0)
				{
					throw new ArgumentOutOfRangeException("dataOffset");
				}

				if (dataOffsetInBlock < 0)
				{
					throw new ArgumentOutOfRangeException("dataOffsetInBlock");
				}

				if (streamDataOffset < 0)
				{
					throw new ArgumentOutOfRangeException("streamDataOffset");
				}

				_dataOffset = dataOffset;
				_dataBlockOffset = blockOffset;
				_dataOffsetInBlock = dataOffsetInBlock;
				_streamDataOffset = streamDataOffset;
			}

			/// <summary>
			/// Records where the last block read or write began.
			/// </summary>
			public void SetPrevious(long previousBlockOffset, long previousDataOffset, long previousDataOffsetInBlock, long previousStreamDataOffset)
			{
				if (previousBlockOffset < 0)
				{
					throw new ArgumentOutOfRangeException("previousBlockOffset");
				}

				if (previousDataOffset < 0)
				{
					throw new ArgumentOutOfRangeException("previousDataOffset");
				}

				if (previousDataOffsetInBlock < 0)
				{
					throw new ArgumentOutOfRangeException("previousDataOffsetInBlock");
				}

				if (previousStreamDataOffset < 0)
				{
					throw new ArgumentOutOfRangeException("previousStreamDataOffset");
				}

				_previousBlockOffset = previousBlockOffset;
				_previousDataOffset = previousDataOffset;
				_previousDataOffsetInBlock = previousDataOffsetInBlock;
				_previousStreamDataOffset = previousStreamDataOffset;
			}

			public void PushPosition()
			{
				_previousBlockOffset = _dataBlockOffset;
				_previousDataOffset = _dataOffset;
				_previousDataOffsetInBlock = _dataOffsetInBlock;
			}

			public void PopPosition()
			{
				_dataBlockOffset = _previousBlockOffset;
				_dataOffset = _previousDataOffset;
				_dataOffsetInBlock = _previousDataOffsetInBlock;
			}
		}

		/// <summary>
		/// Parallel arrays of prefix sums and blocks that end in the total length paired with a
		/// null block; Count is their common length.
		/// </summary>
		private class BlockSeekInformation
		{
			private readonly BlockInformation[] _blockList;
			private readonly long[] _lengthToBlockList;
			private readonly int _length;

			public BlockSeekInformation(long[] lengthToBlockList, BlockInformation[] blockList)
			{
				if (lengthToBlockList == null)
				{
					throw new ArgumentNullException("lengthToBlockList");
				}
				if (blockList == null)
				{
					throw new ArgumentNullException("blockList");
				}
				if (lengthToBlockList.Length != blockList.Length)
				{
					throw new ArgumentException("Длины входных массивов должны совпадать.");
				}

				_lengthToBlockList = lengthToBlockList;
				_blockList = blockList;
				_length = _lengthToBlockList.Length;
			}

			public int Count
			{
				get { return _length; }
			}

			public long[] LengthToBlockList
			{
				get { return _lengthToBlockList; }
			}

			public BlockInformation[] BlockList
			{
				get
				{
					return _blockList;
				}
			}
		}
	}
}
