namespace ContentService.Service.Workers
{
	using System;
	using System.Threading.Tasks;
	using ContentService.Portable.Entities;
	using global::Portable.Core.Models;

	/// <summary>
	/// Downloads one file from SourceUri to TargetPath and reports its progress, completion and
	/// errors through events.
	/// </summary>
	internal interface IDownloadWorker
	{
		event EventHandler<DownloadWorkerEventArgs> OnComplete;
		event EventHandler<DownloadWorkerEventArgs> OnProgress;
		event EventHandler<DownloadWorkerErrorEventArgs> OnError;

		/// <summary>
		/// Shared download file information
		/// </summary>
		DownloadEntityInfo Info { get; }

		/// <summary>
		/// URI from which is going to download file
		/// </summary>
		string SourceUri { get; }
		/// <summary>
		/// Target path where current file lives
		/// </summary>
		string TargetPath { get; }
		/// <summary>
		/// Start download item
		/// </summary>
		/// <returns></returns>
		Task Start();

		/// <summary>
		/// Stop downloading itme
		/// </summary>
		/// <returns></returns>
		Task Stop();

		/// <summary>
		/// Restart downloading item if downloading was error or abort
		/// </summary>
		/// <returns></returns>
		Task Restart();

		/// <summary>
		/// Get current progress of downloading
		/// </summary>
		/// <returns></returns>
		Task<DownloadProgressInfo> GetProgress();

		/// <summary>
		/// Get download worker state
		/// </summary>
		/// <returns></returns>
		Task<DownloadState> GetState();
	}
}
