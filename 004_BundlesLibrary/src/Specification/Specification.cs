using System;

namespace BundlesLibrary.Specification
{
	/// <summary>
	/// Описание записи пакета.
	/// </summary>
	public interface IEntryInformation
	{
		string Path { get; }
	}

	/// <summary>
	/// Описание хода выполнения операции.
	/// </summary>
	public interface IOperationProgressDescription
	{
		long CurrentValue { get; }
		long Total { get; }
	}

	/// <summary>
	/// Описание хода передачи данных.
	/// </summary>
	[System.Diagnostics.Contracts.ContractClass(typeof(BundlesLibrary.AdHoc.ContractClassForITransferProgressDescription))]
	public interface ITransferProgressDescription : IOperationProgressDescription
	{
	}

	/// <summary>
	/// Описание очередного полученного элемента данных.
	/// </summary>
	public interface IDataItemDescription<out T>
	{
		T Item { get; }
		long CurrentValue { get; }
		long Total { get; }
	}

	/// <summary>
	/// Провайдер данных пакета.
	/// </summary>
	public interface IDataProvider : IDisposable
	{
	}

	public struct OperationProgressDescription : IOperationProgressDescription
	{
		private readonly long _currentValue;
		private readonly long _total;

		public OperationProgressDescription(long currentValue, long total)
		{
			_currentValue = currentValue;
			_total = total;
		}

		public long CurrentValue
		{
			get { return _currentValue; }
		}

		public long Total
		{
			get { return _total; }
		}
	}
}
