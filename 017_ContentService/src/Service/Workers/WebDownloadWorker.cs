/*
 * Downloads one URI to a local file with WebClient and reports progress, errors and completion
 * through the base class's event handlers. Start creates a cancellation source under a lock and
 * calls Run, which wires the client's events, arms an inactivity timer and starts the download.
 * Stop cancels that source, and the registered callback turns this into CancelAsync on the client.
 * The progress handler updates one shared progress object and limits how often progress events are
 * raised. The completion handler sets the final state and, for images, writes a _small copy beside
 * the file before raising completion.
 */
using ContentService.Portable.Entities;
using ContentService.Service.Helpers;
using ContentService.Service.Logger;
using System;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Portable.Core.Models;
using ContentService.AppMetrics;


namespace ContentService.Service.Workers
{
    class WebDownloadWorker : DownloadWorkerBase
    {
        /// <summary>
        /// Inactivity window: each progress event rearms the timer, so only 300 seconds with no
        /// progress cancels the download.
        /// </summary>
        private const int DownloadTimeoutSec = 300;
        private const int BufferSize = 8192;
        /// <summary>
        /// Bounds passed to ImageUtils.ResizeImage for the _small copy of large images.
        /// </summary>
        private const int MaxImageHeight = 320;
        private const int MaxImageWidth = 320;

        /// <summary>
        /// Written by Run and the completion handler, and read by GetState.
        /// </summary>
        DownloadState _state;
        Task _task;
        object _tlock = new object();
        DownloadProgressInfo _progress = new DownloadProgressInfo();
        /// <summary>
        /// Snapshot of the last raised progress event, used to decide when to raise the next one;
        /// null until the first event.
        /// </summary>
        RaisedProgressInfo _raisedProgress;
        CancellationTokenSource _cancelTokens;

        public WebDownloadWorker(string uri, string path, DownloadEntityInfo info)
            : base(uri, path, info)
        {
        }

        public async override Task Start()
        {
            lock (_tlock)
            {
                ServiceLog.Debug("WebDownloadWorker Start: {0}", TargetPath);

                // A second Start is rejected until Stop has cleared _task.
                if (_task != null)
                {
                    throw new InvalidOperationException();
                }

                _cancelTokens = new CancellationTokenSource();
                _task = Run();
            }
        }

        public async override Task Stop()
        {
            lock (_tlock)
            {
                ServiceLog.Debug("WebDownloadWorker Cancel: {0}", TargetPath);

                if (_cancelTokens == null)
                {
                    ServiceLog.Debug("WebDownloadWorker Cant be cancelled: {0}", TargetPath);
                }
                else
                {
                    _cancelTokens.Cancel();
                }

                // Waits at most 3000 ms, then logs and gives up; clearing _task afterwards lets
                // Start be called again.
                if (_task != null && !_task.IsCompleted)
                {
                    _task.Wait(3000);

                    if (!_task.IsCompleted)
                    {
                        ServiceLog.Debug("WebDownloadWorker is not responding: {0}", TargetPath);
                    }
                }

                _task = null;
            }
        }

        /// <summary>
        /// Run's task completes once the download has been handed to the client; the outcome
        /// arrives later through the completion handler.
        /// </summary>
        async Task Run()
        {
            _state = DownloadState.Progress;

            try
            {
                WebClient c = new WebClient();

                // Cancelling the token from Stop or from the timeout ends up here, and the
                // download then completes with e.Cancelled set.
                _cancelTokens.Token.Register(() => { c.CancelAsync(); });

                Timer timeoutTimer = new Timer(state =>
                {
                    ServiceLog.Debug("WebDownloadWorker Cancel By Timeout");
                    _cancelTokens.Cancel();
                }, null, TimeSpan.FromSeconds(DownloadTimeoutSec), Timeout.InfiniteTimeSpan);

                c.DownloadProgressChanged += (s, e) =>
                {
                    timeoutTimer.Change(TimeSpan.FromSeconds(DownloadTimeoutSec), Timeout.InfiniteTimeSpan);

                    _progress.TotalBytes = e.TotalBytesToReceive;
                    _progress.ReceivedBytes = e.BytesReceived;
                    _progress.Percent = e.ProgressPercentage;

                    // Raises on the first event, at 100%, after more than 4096 bytes or after more
                    // than one second since the last raise. Example: last raise at 10000 bytes;
                    // 13000 bytes half a second later is skipped, and 14200 bytes is raised.
                    if (_raisedProgress == null || _progress.Percent == 100 || _progress.ReceivedBytes - _raisedProgress.ReceivedBytes > 4096 ||
                         (DateTime.Now.Subtract(_raisedProgress.Time).TotalMilliseconds > 1000))
                    {
                        OnProgressEventHandler(new DownloadWorkerEventArgs { Worker = this });
                        _raisedProgress = new RaisedProgressInfo { ReceivedBytes = _progress.ReceivedBytes, Time = DateTime.Now };
                    }
                };

                c.DownloadFileCompleted += (s, e) =>
                {
                    // stop timeout monitoring
                    timeoutTimer.Change(Timeout.Infinite, Timeout.Infinite);

                    // Cancellation only sets the state; no error or completion event is raised for
                    // it.
                    if (e.Cancelled)
                    {
                        _state = DownloadState.Cancel;
                        ServiceLog.Debug("WebDownloadWorker {1} Canceled: {0}", TargetPath, Info.Kind);
                    }
                    else if (e.Error != null)
                    {
                        MetricsAggregator.Increment(e.Error);
                        _state = DownloadState.Error;

                        var exception = e.Error.GetBaseException();
                        ServiceLog.Debug("WebDownloadWorker {1} Error: {0} {2}", TargetPath, Info.Kind, exception.Message);
                        // The log shows the innermost exception's message, but the event carries
                        // the outer error's message.
                        OnErrorEventHandler(new DownloadWorkerErrorEventArgs { Worker = this, Message = e.Error.Message });
                    }
                    else
                    {
                        _state = DownloadState.Complete;
                        ServiceLog.Debug("WebDownloadWorker {1} Complete: {0}", TargetPath, Info.Kind);
                    }

                    if (_state == DownloadState.Complete)
                    {
                        // для изображений создаём уменьшенную копию
                        if (Info.Kind == DownloadEntityKind.Image)
                        {
                            var path = TargetPath;
                            var folder = Path.GetDirectoryName(path);
                            var filenameOnly = Path.GetFileNameWithoutExtension(path);
                            var ext = Path.GetExtension(path);
                            // For example, photo.jpg becomes photo_small.jpg in the same folder.
                            var n = filenameOnly + "_small" + ext;
                            var target = Path.Combine(folder, n);

                            var fi = new FileInfo(path);

                            var copyUnchanged = true;
                            // Only files over 92160 bytes are resized; smaller files, and files
                            // whose resize returns false, are copied as they are.
                            if (fi.Length > 90 * 1024)
                            {
                                if (ImageUtils.ResizeImage(path, target, MaxImageWidth, MaxImageHeight))
                                {
                                    copyUnchanged = false;
                                    ServiceLog.Debug("WebDownloadWorker {1} {0} resized", filenameOnly, Info.Kind);
                                }
                            }

                            if (copyUnchanged)
                            {
                                // File.Copy with overwrite replaces a small copy that already
                                // exists.
                                File.Copy(path, target, true);
                            }
                        }

                        OnCompleteEventHandler(new DownloadWorkerEventArgs { Worker = this });
                    }
                };

                c.DownloadFileAsync(new Uri(SourceUri),TargetPath);
            }
            catch (Exception ex)
            {
                MetricsAggregator.Increment(ex);
                _state = DownloadState.Error;

                ServiceLog.Debug("WebDownloadWorker {1} Error: {0}", TargetPath, Info.Kind);
                OnErrorEventHandler(new DownloadWorkerErrorEventArgs { Worker = this, Message = ex.Message });
            }
        }

        public async override Task<DownloadProgressInfo> GetProgress()
        {
            // Returns the same object the progress handler keeps updating, not a snapshot.
            return _progress;
        }

        public async override Task<DownloadState> GetState()
        {
            return _state;
        }

        private class RaisedProgressInfo
        {
            public long ReceivedBytes { get; set; }
            public DateTime Time { get; set; }
        }
    }
}
