/*
 * Combines a cache-server worker and a direct worker into one worker that takes the cached
 * worker's source, target and info. The inner workers' progress and completion are re-raised with
 * the chain as the worker. On the cached worker's error, the direct worker is started, and only
 * the direct worker's error is passed on. Progress and state come from whichever worker is
 * current.
 */
using System.Threading.Tasks;
using Portable.Core.Models;

namespace ContentService.Service.Workers
{
    /// <summary>
    /// Runs the cached worker (the cache server) first; when it fails, the direct worker takes over
    /// the same target. Events are raised as the chain's own.
    /// </summary>
    internal class DownloadWorkersChain : DownloadWorkerBase
    {
        private readonly IDownloadWorker _cached;
        private readonly IDownloadWorker _direct;
        /// <summary>
        /// Starts as the cached worker, switches to the direct one on the cached worker's error,
        /// and goes back to the cached one on Start.
        /// </summary>
        private IDownloadWorker _current;

        public DownloadWorkersChain(IDownloadWorker cached, IDownloadWorker direct)
            : base(cached.SourceUri, cached.TargetPath, cached.Info)
        {
            _cached = cached;
            _direct = direct;
            _current = cached;

            foreach (var w in new[] { cached, direct })
            {
                w.OnProgress += (s, e) => OnProgressEventHandler(new DownloadWorkerEventArgs { Worker = this });
                w.OnComplete += (s, e) => OnCompleteEventHandler(new DownloadWorkerEventArgs { Worker = this });
            }

            // The cached worker's error is not re-raised; only a failure of the direct worker
            // reaches the chain's listeners.
            _cached.OnError += async (s, e) =>
            {
                _current = _direct;
                await _direct.Start();
            };
            _direct.OnError += (s, e) => OnErrorEventHandler(new DownloadWorkerErrorEventArgs { Worker = this, Message = e.Message });
        }

        public override async Task Start()
        {
            _current = _cached;
            await _cached.Start();
        }

        public override async Task Stop()
        {
            // Both are stopped, since either may be the one running after a fallback.
            await _direct.Stop();
            await _cached.Stop();
        }

        public override Task<DownloadProgressInfo> GetProgress()
        {
            return _current.GetProgress();
        }

        public override Task<DownloadState> GetState()
        {
            return _current.GetState();
        }
    }
}
