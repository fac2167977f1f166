using System;
using System.ComponentModel;
using System.Diagnostics.Contracts;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using BundlesLibrary.Constants;
using BundlesLibrary.Misc;
using BundlesLibrary.Specification;

namespace BundlesLibrary.AdHoc
{
	/// <summary>
	/// Предоставляет функции доступа к данным, хранящихся в пакете.
	/// </summary>
	public abstract class DataProvider : IDataProvider
	{
		/// <summary>
		/// При реализации в производном классе отвечает за получение списка записей в пакете.
		/// </summary>
		/// <returns>Полный список записей в пакете.</returns>
		public abstract IEntryInformation[] GetEntryList();

		/// <summary>
		/// При реализации в производном классе отвечает за добавление записи в пакет.
		/// </summary>
		/// <param name="entryPath">Путь к добавляемой записи.</param>
		/// <returns>Информация о добавленной записи.</returns>
		public abstract IEntryInformation AppendEntry(string entryPath);

		/// <summary>
		/// При реализации в производном классе отвечает за удаление указанной записи из пакета.
		/// </summary>
		/// <param name="entryInformation">Информация об удаляемой записи.</param>
		public abstract void DeleteEntry(IEntryInformation entryInformation);

		/// <summary>
		/// При реализации в производном классе отвечает за установку аттрибутов пакета.
		/// </summary>
		/// <param name="bundleAttribute">Применяемый аттрибут.</param>
		/// <param name="attributes">Устанавливаемый аттрибут.</param>
		public abstract void SetBundleAttrubute(BundleAttribute bundleAttribute, byte[] attributes);

		/// <summary>
		/// При реализации в производном классе представляет собой аттрибут пакета.
		/// </summary>
		/// <param name="bundleAttribute">Запрашиваемый аттрибут.</param>
		/// <returns>Запроашиваемый аттрибут пакета.</returns>
		public abstract byte[] GetBundleAttribute(BundleAttribute bundleAttribute);

		/// <summary>
		/// При реализации в производном классе представляет собой аттрибут записи.
		/// </summary>
		/// <param name="entryInformation">Целевая запись.</param>
		/// <param name="attrubutes">Представляемый аттрибут.</param>
		public abstract void SetEntryAttributes(IEntryInformation entryInformation, byte[] attrubutes);

		/// <summary>
		/// При реализации в производном классе получает произвольное свойство записи пакета.
		/// </summary>
		/// <param name="entryInformation">Целевая запись.</param>
		/// <returns>Аттрибут записи.</returns>
		public abstract byte[] GetEntryAttributes(IEntryInformation entryInformation);

		/// <summary>
		/// При реализации в производном классе в производном классе создаёт поток для записи, позволяющий считывать содержимое записи.
		/// </summary>
		/// <param name="entryInformation">Запись, для которой требуется создать поток.</param>
		/// <param name="accessMode">Режим доступа, с которым будет открыт поток записи.</param>
		/// <returns>Поток для записи, при закрытии которого, данные накладываются в пакете.</returns>
		public abstract Stream CreateDataEntryStream(IEntryInformation entryInformation, BundleAccessMode accessMode);

		/// <summary>
		/// Предоставляет готовую синхронизированную оболочку доступа к пакету.
		/// </summary>
		/// <param name="dataProvider">Исходный объект для создания синхронизированной оболочки.</param>
		public static DataProviderSynchronized Synchronized(DataProvider dataProvider)
		{
			// The wrapper locks on its own object, not on dataProvider. Calls made directly on the
			// original provider are therefore not serialized with calls made through the wrapper.
			return new DataProviderSynchronized(dataProvider);
		}

		/// <summary>
		/// При реализации в производном классе отвечает за получение списка записей в пакете в отдельном потоке.
		/// </summary>
		/// <returns>Полный список записей в пакете.</returns>
		public virtual Task<BundlesLibrary.Specification.IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
		{
			// The base async methods ignore cancellationToken and progress. They run the
			// synchronous method on the thread pool, and its exceptions surface through the
			// returned task.
			return Task.Run(() => GetEntryList());
		}

		/// <summary>
		/// Асинхронно добавляет запись в пакет.
		/// </summary>
		/// <param name="entryPath">Путь к добавляемой записи.</param>
		/// <param name="cancellationToken">Токен отмены запроса к добавлению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для  отслеживания хода выполнения добавления записи в пакет.</param>
		/// <returns>Задача, позволяющая отследить процесс добавления записи в пакет.</returns>
		public virtual Task<BundlesLibrary.Specification.IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			// The path is captured by the lambda and read when the task runs, not when this method
			// is called.
			return Task.Run(() => AppendEntry(entryPath));
		}

		/// <summary>
		/// Асинхронно удаляет указанную запись из пакета.
		/// </summary>
		/// <param name="entryInformation">Информация об удаляемой записи.</param>
		/// <param name="cancellationToken">Токен отмены запроса к удалению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода выполнения удаления записи из пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс удаления записи из пакета.</returns>
		public virtual Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			return Task.Run(() => DeleteEntry(entryInformation));
		}


		/// <summary>
		/// При реализации в производном классе отвечает за установку аттрибутов пакета в отдельном потоке.
		/// </summary>
		/// <param name="bundleAttribute">Применяемый аттрибут.</param>
		/// <param name="attribute">Устанавливаемый аттрибут.</param>
		/// <param name="cancellationToken">Токен отмены запроса к удалению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса установки аттрибута пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс установки аттрибута пакета.</returns>
		public virtual Task SetBundleAttrubuteAsync(BundleAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => SetBundleAttrubute(bundleAttribute, attribute));
		}

		/// <summary>
		/// Асинхронно получает указанный аттрибут пакета.
		/// </summary>
		/// <param name="bundleAttribute">Требуемый аттрибут.</param>
		/// <param name="cancellationToken">Токен отмены запроса к удалению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса получения аттрибута пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс получения аттрибута пакета.</returns>
		public virtual Task<byte[]> GetBundleAttributeAsync(BundleAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => GetBundleAttribute(bundleAttribute));
		}

		/// <summary>
		/// При реализации в производном классе отвечает за установку аттрибутов записи пакета в отдельном потоке.
		/// </summary>
		/// <param name="entryInformation">Запись.</param>
		/// <param name="attrubute">Представляемый аттрибут.</param>
		/// <param name="cancellationToken">Токен отмены запроса к установке аттрибута записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса установки аттрибута записи пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс получения аттрибута записи пакета.</returns>
		public virtual Task SetEntryAttributesAsync(IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => SetEntryAttributes(entryInformation, attrubute));
		}

		/// <summary>
		/// При реализации в производном классе отвечает за получения аттрибутов записи пакета. в отдельном потоке.
		/// </summary>
		/// <param name="entryInformation">Целевая запись.</param>
		/// <param name="cancellationToken">Токен отмены запроса к получения аттрибута записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса получения аттрибута записи пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс установки аттрибута записи пакета.</returns>
		public virtual Task<byte[]> GetEntryAttributesAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => GetEntryAttributes(entryInformation));
		}

		/// <summary>
		/// Освобождает используемые провайдером данных ресурсы.
		/// </summary>
		public virtual void Close()
		{
			// Close and Dispose share one path. Both call Dispose(true), after which the finalizer
			// is suppressed because derived classes have released everything already.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Освобождает используемые провайдером данных ресурсы.
		/// </summary>
		public void Dispose()
		{
			Close();
		}

		/// <summary>
		/// Освобождает используемые провайдером данных ресурсы.
		/// </summary>
		/// <param name="disposing">Значение <code>true</code>, если освобождается явным вызовом метода <see cref="Dispose()"/>, или <code>false</code>, если производится деструкция объекта <see cref="DataProvider"/>.</param>
		protected virtual void Dispose(bool disposing)
		{
			
		}
	}

	[ContractClassFor(typeof(ITransferProgressDescription))]
	abstract class ContractClassForITransferProgressDescription : ITransferProgressDescription
	{
		public long CurrentValue
		{
			// These getters exist only so the class compiles. The contract is expressed by the
			// invariant method below.
			get { return default(long); }
		}

		public long Total
		{
			get { return default(long); }
		}

		/// <summary>
		/// Every ITransferProgressDescription must keep 0 &lt;= CurrentValue &lt;= Total. For
		/// example, 30 of 100 is valid, while 120 of 100 or -1 violates the contract.
		/// </summary>
		[ContractInvariantMethod]
		private void InvariantCaller()
		{
			ITransferProgressDescription self = this;
			Contract.Invariant(self.CurrentValue >= 0);
			Contract.Invariant(self.Total >= 0);
			Contract.Invariant(self.CurrentValue <= self.Total);
		}
	}

	/// <summary>
	/// Представляет реализацию <see cref="DataProvider"/> с готовой синхронизацией
	/// </summary>
	public class DataProviderSynchronized : DataProvider
	{
		private readonly DataProvider _dataProvider;
		private readonly object _syncRoot;

		/// <summary>
		/// The constructor is internal, so instances come only from DataProvider.Synchronized.
		/// Every instance gets its own lock object.
		/// </summary>
		internal DataProviderSynchronized(DataProvider dataProvider)
		{
			_dataProvider = dataProvider;
			_syncRoot = new object();
		}

		/// <summary>
		/// Позволяет синхронизировать вызов методов <see cref="DataProviderSynchronized"/> и его потомков с собственными вызовами.
		/// </summary>
		public object SyncRoot
		{
			// Callers can lock this same object to make several provider calls, such as listing
			// and then deleting, run as one unit against other threads.
			get { return _syncRoot; }
		}

		/// <summary>
		/// Отвечает за получение списка записей в пакете.
		/// </summary>
		/// <returns>Полный список записей в пакете.</returns>
		public override IEntryInformation[] GetEntryList()
		{
			// Each synchronous call runs entirely inside the lock, so only one call at a time
			// reaches the wrapped provider through this wrapper.
			lock(_syncRoot)
				return _dataProvider.GetEntryList();
		}

		/// <summary>
		/// Отвечает за добавление записи в пакет.
		/// </summary>
		/// <param name="entryPath">Путь к добавляемой записи.</param>
		/// <returns>Информация о добавленной записи.</returns>
		public override IEntryInformation AppendEntry(string entryPath)
		{
			lock(_syncRoot)
				return _dataProvider.AppendEntry(entryPath);
		}

		/// <summary>
		/// Отвечает за удаление указанной записи из пакета.
		/// </summary>
		/// <param name="entryInformation">Информация об удаляемой записи.</param>
		public override void DeleteEntry(IEntryInformation entryInformation)
		{
			lock (_syncRoot)
				_dataProvider.DeleteEntry(entryInformation);
		}

		/// <summary>
		/// Отвечает за установку аттрибутов пакета.
		/// </summary>
		/// <param name="bundleAttribute">Применяемый аттрибут.</param>
		/// <param name="attributes">Устанавливаемый аттрибут.</param>
		public override void SetBundleAttrubute(BundleAttribute bundleAttribute, byte[] attributes)
		{
			lock(_syncRoot)
				_dataProvider.SetBundleAttrubute(bundleAttribute, attributes);
		}

		/// <summary>
		/// Представляет собой аттрибут пакета.
		/// </summary>
		/// <param name="bundleAttribute">Запрашиваемый аттрибут.</param>
		/// <returns>Запроашиваемый аттрибут пакета.</returns>
		public override byte[] GetBundleAttribute(BundleAttribute bundleAttribute)
		{
			lock(_syncRoot)
				return _dataProvider.GetBundleAttribute(bundleAttribute);
		}

		/// <summary>
		/// Устанавливает аттрибут записи.
		/// </summary>
		/// <param name="entryInformation">Целевая запись.</param>
		/// <param name="attrubutes">Устанавливаемый аттрибут.</param>
		public override void SetEntryAttributes(IEntryInformation entryInformation, byte[] attrubutes)
		{
			lock(_syncRoot)
				_dataProvider.SetEntryAttributes(entryInformation, attrubutes);
		}

		/// <summary>
		/// Получает произвольное свойство записи пакета.
		/// </summary>
		/// <param name="entryInformation">Целевая запись.</param>
		/// <returns>Аттрибут записи.</returns>
		public override byte[] GetEntryAttributes(IEntryInformation entryInformation)
		{
			lock(_syncRoot)
				return _dataProvider.GetEntryAttributes(entryInformation);
		}

		/// <summary>
		/// Создаёт поток для записи, позволяющий считывать содержимое записи.
		/// </summary>
		/// <param name="entryInformation">Запись, для которой требуется создать поток.</param>
		/// <param name="accessMode">Режим доступа, с которым будет открыт поток записи.</param>
		/// <returns>Поток для записи, при закрытии которого, данные накладываются в пакете.</returns>
		public override Stream CreateDataEntryStream(IEntryInformation entryInformation, BundleAccessMode accessMode)
		{
			// The returned stream shares this provider's _syncRoot. Reads and writes on an entry
			// stream are therefore serialized with all other calls on the provider. The lock here
			// covers only the creation of the stream.
			lock (_syncRoot)
				return new DataProviderStreamSynchronized(_dataProvider.CreateDataEntryStream(entryInformation, accessMode), _syncRoot);
		}

		/// <summary>
		/// Отвечает за получение списка записей в пакете в отдельном потоке.
		/// </summary>
		/// <returns>Полный список записей в пакете.</returns>
		public override Task<BundlesLibrary.Specification.IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
		{
			return Task.Run(() => { lock (_syncRoot) return _dataProvider.GetEntryListAsync(cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Отвечает за добавление записи в пакет.
		/// </summary>
		/// <param name="entryPath">Путь к добавляемой записи.</param>
		/// <param name="cancellationToken">Токен отмены запроса к добавлению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для  отслеживания хода выполнения добавления записи в пакет.</param>
		/// <returns>Задача, позволяющая отследить процесс добавления записи в пакет.</returns>
		public override Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			return Task.Run(() => { lock (_syncRoot) return _dataProvider.AppendEntryAsync(entryPath, cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Отвечает за удаление указанной записи из пакета.
		/// </summary>
		/// <param name="entryInformation">Информация об удаляемой записи.</param>
		/// <param name="cancellationToken">Токен отмены запроса к удалению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода выполнения удаления записи из пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс удаления записи из пакета.</returns>
		public override Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			return Task.Run(() => { lock (_syncRoot) _dataProvider.DeleteEntryAsync(entryInformation, cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Осуществляет установку аттрибутов пакета в отдельном потоке.
		/// </summary>
		/// <param name="bundleAttribute">Применяемый аттрибут.</param>
		/// <param name="attribute">Устанавливаемый аттрибут.</param>
		/// <param name="cancellationToken">Токен отмены запроса к удалению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса установки аттрибута пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс установки аттрибута пакета.</returns>
		public override Task SetBundleAttrubuteAsync(BundleAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => { lock (_syncRoot) _dataProvider.SetBundleAttrubuteAsync(bundleAttribute, attribute, cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Асинхронно получает указанный аттрибут пакета.
		/// </summary>
		/// <param name="bundleAttribute">Требуемый аттрибут.</param>
		/// <param name="cancellationToken">Токен отмены запроса к удалению записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса получения аттрибута пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс получения аттрибута пакета.</returns>
		public override Task<byte[]> GetBundleAttributeAsync(BundleAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => { lock (_syncRoot) return _dataProvider.GetBundleAttributeAsync(bundleAttribute, cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Осуществляет установку аттрибутов записи пакета в отдельном потоке.
		/// </summary>
		/// <param name="entryInformation">Запись.</param>
		/// <param name="attrubute">Представляемый аттрибут.</param>
		/// <param name="cancellationToken">Токен отмены запроса к установке аттрибута записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса установки аттрибута записи пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс получения аттрибута записи пакета.</returns>
		public override Task SetEntryAttributesAsync(IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => { lock (_syncRoot) _dataProvider.SetEntryAttributesAsync(entryInformation, attrubute, cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Асинхронно получает аттрибуты записи пакета.
		/// </summary>
		/// <param name="entryInformation">Целевая запись.</param>
		/// <param name="cancellationToken">Токен отмены запроса к получения аттрибута записи.</param>
		/// <param name="progress">Объект реализации <see cref="IProgress{T}"/> для отслеживания хода процесса получения аттрибута записи пакета.</param>
		/// <returns>Задача, позволяющая отследить процесс установки аттрибута записи пакета.</returns>
		public override Task<byte[]> GetEntryAttributesAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return Task.Run(() => { lock (_syncRoot) return _dataProvider.GetEntryAttributesAsync(entryInformation, cancellationToken, progress).GetAwaiter().GetResult(); });
		}

		/// <summary>
		/// Disposing the wrapper disposes the wrapped provider as well, so the wrapper owns it from
		/// then on. On finalization nothing is done.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if(!disposing)
				return;
			_dataProvider.Dispose();
		}

		/// <summary>
		/// This wrapper locks each call that touches the source stream's state or data on the
		/// shared root. CanRead, CanSeek and CanWrite are passed through without the lock.
		/// </summary>
		private class DataProviderStreamSynchronized : Stream
		{
			private readonly Stream _sourceStream;
			private readonly object _syncRoot;

			public DataProviderStreamSynchronized(Stream source, object syncRoot)
			{
				_sourceStream = source;
				_syncRoot = syncRoot;
			}

			public override bool CanRead
			{
				get { return _sourceStream.CanRead; }
			}

			public override bool CanSeek
			{
				get { return _sourceStream.CanSeek; }
			}

			public override bool CanWrite
			{
				get { return _sourceStream.CanWrite; }
			}

			public override long Length
			{
				// Length and Position take the lock too, since another thread may be writing or
				// seeking the same underlying data.
				get { lock (_syncRoot) return _sourceStream.Length; }
			}

			public override long Position
			{
				get { lock (_syncRoot) return _sourceStream.Position; }
				set{lock(_syncRoot) _sourceStream.Position = value;}
			}

			public override void Flush()
			{
				lock(_syncRoot)
					_sourceStream.Flush();
			}

			public override long Seek(long offset, SeekOrigin origin)
			{
				lock (_syncRoot)
					return _sourceStream.Seek(offset, origin);
			}

			public override void SetLength(long value)
			{
				lock(_syncRoot)
					_sourceStream.SetLength(value);
			}

			public override int Read(byte[] buffer, int offset, int count)
			{
				lock (_syncRoot)
					return _sourceStream.Read(buffer, offset, count);
			}

			public override void Write(byte[] buffer, int offset, int count)
			{
				lock(_syncRoot)
					_sourceStream.Write(buffer, offset, count);
			}

			protected override void Dispose(bool disposing)
			{
				if (disposing)
					lock (_syncRoot)
						_sourceStream.Dispose();
				base.Dispose(disposing);
			}
		}
	}

	/// <summary>
	/// Предоставляет реализацию <see cref="DataProvider"/> с записью и чтением из файла.
	/// </summary>
	public class FileDataProvider : DataProvider
	{
		/// <summary>
		/// The provider owns both streams. The DataStream works on top of _fileStream, and both are
		/// released together in Dispose.
		/// </summary>
		private readonly BundlesLibrary.IO.DataStream _dataStream;
		private readonly FileStream _fileStream;

		/// <summary>
		/// Создаёт экземпляр объекта <see cref="FileDataProvider"/>.
		/// </summary>
		/// <param name="path">Путь к файлу с пакетом.</param>
		/// <param name="openMode">Режим открытия файла с пакетом.</param>
		/// <param name="accessMode">Режим доступа файла с пакетом.</param>
		/// <param name="shareMode">Режим доступа к файлу с пакетом.</param>
		/// <param name="cryptKeyForPath">Ключ для кодировки карт размещения записей.</param>
		/// <param name="recreateIfFail">Признак, приводящий к пересозданию файла с пакетом, при возникновении ошибки обработки данных.</param>
		public FileDataProvider(string path, BundleOpenMode openMode, BundleAccessMode accessMode, BundleShareMode shareMode, byte[] cryptKeyForPath, bool recreateIfFail)
		{
			try
			{
				// Open hands back both streams. If it throws, it has already closed the FileStream
				// it made, so a retry below can open the same path again.
				_dataStream = Open(path, openMode, accessMode, shareMode, cryptKeyForPath, out _fileStream);
			}
			catch (InvalidDataException)
			{
				// Only InvalidDataException, meaning the package content could not be read, leads
				// to recreation. Missing files, bad arguments and I/O errors always reach the
				// caller.
				if (!recreateIfFail)
					throw;
				// The retry forces CreateNew with the same access, share mode and key. The old
				// package content is then replaced by a fresh empty package.
				_dataStream = Open(path, BundleOpenMode.CreateNew, accessMode, shareMode, cryptKeyForPath, out _fileStream);
			}
		}

		/// <summary>
		/// Создаёт экземпляр объекта <see cref="FileDataProvider"/>.
		/// </summary>
		/// <param name="path">Путь к файлу с пакетом.</param>
		/// <param name="openMode">Режим открытия файла с пакетом.</param>
		/// <param name="accessMode">Режим доступа файла с пакетом.</param>
		/// <param name="shareMode">Режим доступа к файлу с пакетом.</param>
		/// <param name="cryptKeyForPath">Ключ для кодировки карт размещения записей.</param>
		public FileDataProvider(string path, BundleOpenMode openMode, BundleAccessMode accessMode, BundleShareMode shareMode, byte[] cryptKeyForPath)
		{
			_dataStream = Open(path, openMode, accessMode, shareMode, cryptKeyForPath, out _fileStream);
		}

		private static BundlesLibrary.IO.DataStream Open(string path, BundleOpenMode openMode, BundleAccessMode accessMode, BundleShareMode shareMode, byte[] cryptKeyForPath, out FileStream stream)
		{
			// The path is checked for null, empty and invalid characters before any file system
			// call is made.
			if (string.IsNullOrEmpty(path))
				throw new ArgumentException("Путь не задан.");
			if (path.IndexOfAny(Path.GetInvalidPathChars()) >= 0)
				throw new ArgumentException("Путь содержит недопустимые знаки.");

			bool create;
			switch (openMode)
			{
				case BundleOpenMode.CreateNew:
					create = true;
					break;
				case BundleOpenMode.OpenOrCreate:
					// For OpenOrCreate, the choice between reading and initialising depends on
					// whether the file exists at this moment. An existing file is read, never
					// reinitialised.
					create = !File.Exists(path);
					break;
				case BundleOpenMode.Open:
					// A missing file is reported here with its path, before any FileStream is
					// opened for it.
					if (!File.Exists(path))
						throw new FileNotFoundException("Файл пакета не найден.", path);
					create = false;
					break;
				default:
					// Any openMode value outside the three known cases is rejected here, before
					// the file is touched.
					throw new InvalidEnumArgumentException("openMode", (int)openMode, typeof(BundleOpenMode));
			}

			FileMode fmode = openMode.ToFileMode();
			FileAccess faccess = accessMode.ToFileAccess();
			FileShare fshare = shareMode.ToFileShare();

			// A missing parent directory is created only when a new package is written. A relative
			// path with no directory part skips this step.
			if (create)
			{
				string directory = Path.GetDirectoryName(path);
				if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
					Directory.CreateDirectory(directory);
			}

			// The FileMode comes from openMode, while create only tells DataStream.Open whether to
			// write a new package or read an existing one. The two must agree for each
			// BundleOpenMode.
			stream = new FileStream(path, fmode, faccess, fshare);
			try
			{
				// If DataStream.Open fails, the file handle is closed before rethrowing. Otherwise
				// the handle would leak and a recreate retry on the same path could fail on
				// sharing.
				return BundlesLibrary.IO.DataStream.Open(stream, create, cryptKeyForPath);
			}
			catch (Exception)
			{
				stream.Close();
				throw;
			}
		}

		public override Stream CreateDataEntryStream(IEntryInformation entryInformation, BundleAccessMode accessMode)
		{
			return _dataStream.CreateDataEntryStream(entryInformation, accessMode);
		}

		public override IEntryInformation[] GetEntryList()
		{
			return _dataStream.GetEntryList();
		}

		public override Task<IEntryInformation[]> GetEntryListAsync(CancellationToken cancellationToken, IProgress<IDataItemDescription<IEntryInformation>> progress)
		{
			// Async calls go straight to DataStream with the token and progress, unlike the base
			// class, which drops both.
			return _dataStream.GetEntryListAsync(cancellationToken, progress);
		}

		public override IEntryInformation AppendEntry(string entryPath)
		{
			return _dataStream.AppendEntry(entryPath);
		}

		public override Task<IEntryInformation> AppendEntryAsync(string entryPath, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			return _dataStream.AppendEntryAsync(entryPath, cancellationToken, progress);
		}

		public override void DeleteEntry(IEntryInformation entryInformation)
		{
			_dataStream.DeleteEntry(entryInformation);
		}

		public override Task DeleteEntryAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<IOperationProgressDescription> progress)
		{
			return _dataStream.DeleteEntryAsync(entryInformation, cancellationToken, progress);
		}

		public override void SetBundleAttrubute(BundleAttribute bundleAttribute, byte[] attributes)
		{
			_dataStream.SetBundleAttrubute(bundleAttribute, attributes);
		}

		public override Task SetBundleAttrubuteAsync(BundleAttribute bundleAttribute, byte[] attribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return _dataStream.SetBundleAttrubuteAsync(bundleAttribute, attribute, cancellationToken, progress);
		}

		public override byte[] GetBundleAttribute(BundleAttribute bundleAttribute)
		{
			return _dataStream.GetBundleAttribute(bundleAttribute);
		}

		public override Task<byte[]> GetBundleAttributeAsync(BundleAttribute bundleAttribute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return _dataStream.GetBundleAttributeAsync(bundleAttribute, cancellationToken, progress);
		}

		public override void SetEntryAttributes(IEntryInformation entryInformation, byte[] attrubutes)
		{
			// Entry attribute calls map to the singular SetEntryAttribute and GetEntryAttribute
			// methods on DataStream.
			_dataStream.SetEntryAttribute(entryInformation, attrubutes);
		}

		public override Task SetEntryAttributesAsync(IEntryInformation entryInformation, byte[] attrubute, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return _dataStream.SetEntryAttributeAsync(entryInformation, attrubute, cancellationToken, progress);
		}

		public override byte[] GetEntryAttributes(IEntryInformation entryInformation)
		{
			return _dataStream.GetEntryAttribute(entryInformation);
		}

		public override Task<byte[]> GetEntryAttributesAsync(IEntryInformation entryInformation, CancellationToken cancellationToken, IProgress<ITransferProgressDescription> progress)
		{
			return _dataStream.GetEntryAttributeAsync(entryInformation, cancellationToken, progress);
		}

		protected override void Dispose(bool disposing)
		{
			// From a finalizer both streams may already be finalized, so nothing is touched there.
			if (!disposing)
				return;
			// The data stream is disposed first so that anything it still writes on disposal
			// reaches a file that is still open. Only then is the FileStream released.
			_dataStream.Dispose();
			_fileStream.Dispose();
		}
	}
}
