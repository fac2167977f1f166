/*
 * Holds the running download workers behind one Mutex, and starts them, stops them and looks them
 * up. Each worker given to TakeCareOf has its completion, progress and error events forwarded to
 * the pool's own events, so listeners subscribe once to the pool. Every method takes the mutex and
 * waits on worker tasks synchronously, so callers' threads block until the returned task is
 * already complete. Shutdown relies on the mutex being reentrant for its owning thread when it
 * calls StopAll.
 */
using ContentService.Interfaces;
using ContentService.Service.Workers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentService.Service.Logger;

namespace ContentService.Service
{
    class WorkersPool : IWorkersPool
    {
        private Mutex _guard = new Mutex();
        private readonly IList<IDownloadWorker> _workers = new List<IDownloadWorker>();
        public event EventHandler<DownloadWorkerEventArgs> WorkerComplete;
        public event EventHandler<DownloadWorkerEventArgs> WorkerProgress;
        public event EventHandler<DownloadWorkerErrorEventArgs> WorkerError;

        public async Task TakeCareOf(params IDownloadWorker[] workers)
        {
            // Mutex is owned by a thread, so each Start below is waited on synchronously to keep
            // the owning thread. A ReleaseMutex made from a thread that does not own the mutex throws.
            _guard.WaitOne();
            try
            {
                foreach (var w in workers)
                {
                    // Each handler reads the pool event when the worker raises, so subscribers
                    // added to the pool later still receive this worker's events.
                    w.OnComplete += (s, e) =>
                    {
                        if (WorkerComplete != null) WorkerComplete(s, e);
                    };
                    w.OnProgress += (s, e) =>
                    {
                        if (WorkerProgress != null) WorkerProgress(s, e);
                    };
                    w.OnError += (s, e) =>
                    {
                        if (WorkerError != null) WorkerError(s, e);
                    };
                    ServiceLog.Debug("Start {0} {1}", w.GetType(), w.SourceUri);
                    w.Start().GetAwaiter().GetResult();
                    // A worker is added only after its Start returns. If Start throws, that worker
                    // stays out of the list, later workers in the array are not started, and the
                    // exception propagates once the mutex is released.
                    _workers.Add(w);
                }
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        public async Task Shutdown()
        {
            _guard.WaitOne();
            try
            {
                // StopAll waits on the same mutex again. A thread that already owns a
                // System.Threading.Mutex may reacquire it, and each acquisition is matched by its
                // own release.
                StopAll().GetAwaiter().GetResult();
                _workers.Clear();
            }
            catch (Exception)
            {
            }
            finally
            {
                _guard.ReleaseMutex();
            }

        }

        public async Task StopAll()
        {
            _guard.WaitOne();
            try
            {
                // The first Stop that throws ends the loop and its exception is discarded, so
                // later workers are not stopped. When called from Shutdown, the list is still
                // cleared afterwards.
                foreach (var w in _workers)
                {
                    w.Stop().GetAwaiter().GetResult();
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        public async Task<IEnumerable<IDownloadWorker>> GetWorkers()
        {
            _guard.WaitOne();
            try
            {
                // Returns a copy, so callers can enumerate it without holding the mutex.
                return _workers.ToList();
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        public async Task DropThatOne(IDownloadWorker worker)
        {
            _guard.WaitOne();
            try
            {
                // Removal matches by the worker's equality, and does nothing if the worker is not
                // in the list.
                _workers.Remove(worker);
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }

        public async Task<List<IDownloadWorker>> GetWorkers(params string[] resources)
        {
            _guard.WaitOne();
            try
            {
                List<IDownloadWorker> lst = new List<IDownloadWorker>();

                foreach (var rid in resources)
                {
                    // Case-insensitive substring match on the target path, for example id ab12
                    // matches a path ending in AB12.bin. A worker matching several ids, or an id
                    // given twice, appears more than once in the result.
                    var items =
                        _workers.Where(w => w.TargetPath.ToUpper().Contains(rid.ToUpper()));
                    lst.AddRange(items);
                }
                return lst;
            }
            finally
            {
                _guard.ReleaseMutex();
            }
        }
    }
}
