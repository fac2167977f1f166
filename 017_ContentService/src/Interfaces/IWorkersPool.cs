/*
 * Declares an internal pool that takes download workers into its care and raises pool-level
 * complete, progress and error events. It also lets callers list, drop, stop or shut down workers.
 */
namespace ContentService.Interfaces
{
	using System.Collections.Generic;
	using System.Threading.Tasks;
	using ContentService.Service.Workers;

	internal interface IWorkersPool
	{
		event System.EventHandler<DownloadWorkerEventArgs> WorkerComplete;

		event System.EventHandler<DownloadWorkerEventArgs> WorkerProgress;

		event System.EventHandler<DownloadWorkerErrorEventArgs> WorkerError;

		Task TakeCareOf(params IDownloadWorker[] worker);
		Task StopAll();
		Task Shutdown();

		Task<IEnumerable<IDownloadWorker>> GetWorkers();
		Task DropThatOne(IDownloadWorker worker);
		/// <summary>
		/// This overload selects workers by resource id and returns a List rather than an
		/// IEnumerable.
		/// </summary>
		Task<List<IDownloadWorker>> GetWorkers(params string[] resources);
	}
}
