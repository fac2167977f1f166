/*
 * Holds what all download workers share: the source URI, target path and entity info, fixed at
 * construction; the complete, progress and error events; and a default restart. Subclasses
 * implement start, stop, progress and state, and raise events through the protected helpers, which
 * do nothing when no handler is attached.
 */
using System;
using System.Threading.Tasks;
using ContentService.Portable.Entities;
using Portable.Core.Models;

namespace ContentService.Service.Workers
{
    /// <summary>
    /// Names the worker an event is about; a wrapping worker sets it to itself.
    /// </summary>
    internal class DownloadWorkerEventArgs : EventArgs
    {
        public IDownloadWorker Worker { get; set; }
    }

    internal class DownloadWorkerErrorEventArgs : DownloadWorkerEventArgs
    {
        public string Message { get; set; }
    }

    /// <summary>
    /// Common part of the download workers: the source, the target, the shared info and the events.
    /// </summary>
    internal abstract class DownloadWorkerBase : IDownloadWorker
    {
        public event EventHandler<DownloadWorkerEventArgs> OnComplete;
        public event EventHandler<DownloadWorkerEventArgs> OnProgress;
        public event EventHandler<DownloadWorkerErrorEventArgs> OnError;

        protected DownloadWorkerBase(string uri, string path, DownloadEntityInfo info)
        {
            SourceUri = uri;
            TargetPath = path;
            Info = info;
        }

        public DownloadEntityInfo Info { get; private set; }

        public string SourceUri { get; private set; }

        public string TargetPath { get; private set; }

        public abstract Task Start();

        public abstract Task Stop();

        /// <summary>
        /// Stop is awaited fully before Start, so the two never overlap.
        /// </summary>
        public virtual async Task Restart()
        {
            await Stop();
            await Start();
        }

        public abstract Task<DownloadProgressInfo> GetProgress();

        public abstract Task<DownloadState> GetState();

        protected void OnCompleteEventHandler(DownloadWorkerEventArgs e)
        {
            OnComplete?.Invoke(this, e);
        }

        protected void OnProgressEventHandler(DownloadWorkerEventArgs e)
        {
            OnProgress?.Invoke(this, e);
        }

        protected void OnErrorEventHandler(DownloadWorkerErrorEventArgs e)
        {
            OnError?.Invoke(this, e);
        }
    }
}
