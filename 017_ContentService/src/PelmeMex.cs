/*
 * Builds the content service's parts over one data context and wires them together: the data
 * coordinator, configuration, sessions, cloud API access, the download worker pool and the
 * controllers, all sharing one event-generator holder. Download workers report completion and
 * errors to this class, which matches each worker's target path against stored resource ids and
 * raises the matching client events. StartScheduler launches two background loops that run the
 * periodic tasks against this instance. StopScheduler cancels those loops, waits for them to end,
 * and then stops the pool's workers. Session lookups and token checks go through the session
 * repository.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ContentService.AppMetrics;
using ContentService.Bundles;
using ContentService.Controllers;
using ContentService.Data;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using ContentService.Service;
using ContentService.Service.Logger;
using ContentService.Service.Tasks;
using ContentService.Service.Tools;
using ContentService.Service.Workers;
using ContentService.Stubs;
using global::Portable.Core.Models;
using global::Portable.Logger.Interfaces;

namespace ContentService
{
    /// <summary>
    /// The content service: its data, configuration, sessions, cloud APIs, download workers and
    /// controllers, as the web application, the tasks and the tools use them.
    /// </summary>
    public class PelmeMex
    {
        /// <summary>
        /// Holder handed to the data coordinator as well. It starts with a stub generator, and
        /// SetEventGenerator swaps the generator inside it, so code that reads through the holder
        /// when raising an event uses whatever generator was set last.
        /// </summary>
        private readonly EventGeneratorRef _eventGenerator = new EventGeneratorRef { EventGenerator = new StubEventGenerator() };
        private readonly ISessionRepository _sessions;

        internal readonly IWorkersPool WorkersPool;
        internal readonly IDownloadWorkersFactory DownloadWorkers;
        internal readonly IBundleReaderFactory BundleReaders;
        internal readonly IAccessTokenGenerator TokenGenerator;
        internal readonly ObbetroUserInformer UserInformer;

        /// <summary>
        /// Later parts read earlier ones: the download factory needs Data.All.Storage and Config,
        /// and the user informer needs the API provider. ControllersFactory receives this instance,
        /// so it is created after every other member has been set.
        /// </summary>
        public PelmeMex(IServicePathBuilder pathBuilder, IFilesStorage filesStorage, IDataContext dataContext)
        {
            Data = new DataProviderCoordinator(dataContext, pathBuilder, filesStorage, _eventGenerator);
            Config = new ServiceConfiguration(dataContext);
            _sessions = new SessionsRepository(dataContext);
            TokenGenerator = new DefaultTokenGenerator();
            WorkersPool = new WorkersPool();
            DownloadWorkers = new DownloadWorkersFactory(Data.All.Storage, Config);
            BundleReaders = new BundleReaderFactory(TimeSpan.FromMinutes(5));
            var apiProvider = new ObbetroApiProvider(Data.All.Profiles);
            ApiProvider = apiProvider;
            UserInformer = new ObbetroUserInformer(apiProvider, Data.All.Profiles);
            Controllers = new ControllersFactory(this);

            // Handlers of events run as async void: a failure is counted, never let out.
            WorkersPool.WorkerComplete += async (s, e) => { try { await OnWorkerComplete(e.Worker); } catch (Exception ex) { MetricsAggregator.Increment(ex); } };
            WorkersPool.WorkerError += async (s, e) => { try { await OnWorkerError(e.Worker, e.Message); } catch (Exception ex) { MetricsAggregator.Increment(ex); } };
            // Each proxy change in the configuration reruns the proxy tool with this service.
            Config.OnProxyChanged += async (s, e) => await UpdateProxyTool.RunAsync(this);
        }

        public ILogService Log
        {
            get { return ServiceLog.Instance; }
        }

        public IServiceConfigurationRepository Config { get; private set; }

        public ControllersFactory Controllers { get; private set; }

        internal IObbetroApiProvider ApiProvider { get; private set; }

        internal IDataProviderCoordinator Data { get; private set; }

        internal ISessionRepository Sessions
        {
            get { return _sessions; }
        }

        public void SetEventGenerator(IContentServiceEventGenerator generator)
        {
            _eventGenerator.EventGenerator = generator;
        }

        /// <summary>
        /// A null or empty token is rejected without touching the repository. Otherwise the token
        /// is valid when the session lookup finds a session, waiting on that lookup's result
        /// synchronously.
        /// </summary>
        public bool IsTokenValid(string token)
        {
            return !string.IsNullOrEmpty(token) && _sessions.Find(token).Result != null;
        }

        public async Task<SessionContext> GetSession(string token)
        {
            return await _sessions.Find(token);
        }

        /// <summary>
        /// The pong goes through the generator current at call time.
        /// </summary>
        public async Task Ping()
        {
            _eventGenerator.EventGenerator.Rise_Pong();
        }

        /// <summary>
        /// Time between two runs of the cloud sync tasks, and of the download state task.
        /// </summary>
        private static readonly TimeSpan SyncPeriod = TimeSpan.FromSeconds(30);
        private static readonly TimeSpan StatePeriod = TimeSpan.FromSeconds(2);

        /// <summary>
        /// Guards _schedulerStop and _scheduled together; a non-null _schedulerStop means the loops
        /// are running.
        /// </summary>
        private readonly object _schedulerLock = new object();
        private CancellationTokenSource _schedulerStop;
        private Task[] _scheduled = new Task[0];

        /// <summary>
        /// Runs the tasks at once and then periodically, the sync tasks one after another in the
        /// order each needs the one before (tokens, leases, bundles, resources, downloads, licences,
        /// signatures, chat), until StopScheduler.
        /// </summary>
        public async Task StartScheduler()
        {
            lock (_schedulerLock)
            {
                // A second start while the loops are running does nothing, and it also skips the
                // proxy update below.
                if (_schedulerStop != null)
                {
                    return;
                }
                // A fresh source is made for each run, because StopScheduler clears the field
                // after cancelling; this lets the scheduler be started again.
                _schedulerStop = new CancellationTokenSource();
                var token = _schedulerStop.Token;
                // The two loops are independent. The sync chain runs every 30 seconds and the
                // state task every 2 seconds, so a slow sync pass does not hold up state updates.
                _scheduled = new[]
                {
                    RunPeriodically(token, SyncPeriod,
                        new RefreshTokensTask(), new ProfilesUpdateTask(), new BundlesAquireTask(), new BundlesCollectTask(),
                        new ResourcesCollectTask(), new ResourceDownloadTask(), new LicenseAquireTask(), new SignatureAquireTask(),
                        new ChatUpdateTask(), new RemoveUnusedResourcesTask(), new ServiceGarbageCollectTask(), new DeviceInfoReportTask()),
                    RunPeriodically(token, StatePeriod, new UpdateContentStateTask())
                };
            }
            // Runs only on a real start, after the lock has been released.
            await UpdateProxyTool.RunAsync(this);
        }

        public async Task StopScheduler()
        {
            Task[] scheduled;
            lock (_schedulerLock)
            {
                if (_schedulerStop == null)
                {
                    return;
                }
                // Cancel and clear under the lock so a concurrent StartScheduler sees the stopped
                // state. The awaits follow after release, because a lock cannot span an await.
                _schedulerStop.Cancel();
                _schedulerStop = null;
                scheduled = _scheduled;
            }
            // Each loop finishes the task it is executing before it notices the cancellation, so
            // this wait can last as long as the slowest running task.
            await Task.WhenAll(scheduled);
            // Workers are stopped only after both loops have ended, so the scheduled download task
            // can no longer start new ones.
            await WorkersPool.StopAll();
        }

        /// <summary>
        /// Each pass awaits the tasks one by one in the given order, then waits the period.
        /// Cancellation is checked before each task and between passes. A cancelled delay is
        /// swallowed, so the loop ends through its condition instead of faulting. Example: with a
        /// 30-second period and a pass taking 12 seconds, passes start about 42 seconds apart.
        /// </summary>
        private Task RunPeriodically(CancellationToken token, TimeSpan period, params ContentServiceTaskBase[] tasks)
        {
            return Task.Run(async () =>
            {
                while (!token.IsCancellationRequested)
                {
                    foreach (var task in tasks)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        await task.Execute(this);
                    }
                    try
                    {
                        await Task.Delay(period, token);
                    }
                    catch (TaskCanceledException)
                    {
                    }
                }
            });
        }

        /// <summary>
        /// Case-insensitive substring test on the worker's target path. For example, a path ending
        /// in AB12.bin matches the id ab12. An empty id would match every path, since every string
        /// contains the empty string, so null or empty ids are rejected first.
        /// </summary>
        private static bool Targets(IDownloadWorker worker, string resourceId)
        {
            return !string.IsNullOrEmpty(resourceId) && worker.TargetPath.ToUpper().Contains(resourceId.ToUpper());
        }

        /// <summary>
        /// A finished download tells the clients what it brought: a cover, a key's data, a licence,
        /// a signature.
        /// </summary>
        private async Task OnWorkerComplete(IDownloadWorker worker)
        {
            var all = Data.All;
            var events = _eventGenerator.EventGenerator;
            // Dispatches on the download kind, and kinds not listed raise nothing. Each case scans
            // the whole repository for entries whose resource id occurs in the worker's target
            // path.
            switch (worker.Info.Kind)
            {
                case DownloadEntityKind.COVER:
                    // Distinct sends one cover event per catalog id even when several entries
                    // match.
                    foreach (var catalogId in (await all.Catalog.GetAll()).Where(c => Targets(worker, c.Cover)).Select(c => c.Id).Distinct())
                        events.Rise_CoverUpdated(catalogId);
                    break;
                case DownloadEntityKind.SOFTWARE_KEY:
                    foreach (var key in (await all.SoftwareKeys.GetAll()).Where(k => Targets(worker, k.Model.Body)))
                        events.Rise_SoftwareKeyAdded(key.AccountId, key.Id);
                    break;
                case DownloadEntityKind.LICENSE:
                    // Only licences with a reference are tested. A licence whose lease is not
                    // found raises nothing, and the event carries the licence data read back from
                    // storage.
                    foreach (var license in (await all.Licenses.GetAll()).Where(l => l.Ref != null && Targets(worker, l.Ref.Id)))
                    {
                        var lease = await all.Leases.Find(license.LeaseId);
                        if (lease != null)
                            events.Rise_LicenseAdded(lease.AccountId, lease.Id, lease.Catalog.Id, license.KeyNumber, await all.Storage.GetResourceData(license.Ref));
                    }
                    break;
                case DownloadEntityKind.SIGNATURE_BUNDLE:
                    // Only signatures with a body reference are tested. One whose bundle is not
                    // found raises nothing, and the event carries the body read back from storage.
                    foreach (var signature in (await all.Signatures.GetAll()).Where(g => g.BodyRef != null && Targets(worker, g.BodyRef.Id)))
                    {
                        var bundle = await all.Bundles.Find(signature.BundleId);
                        if (bundle != null)
                            events.Rise_SignatureAdded(bundle.Catalog.Id, signature.BundleId, signature.KeyNumber, await all.Storage.GetResourceData(signature.BodyRef));
                    }
                    break;
            }
        }

        private async Task OnWorkerError(IDownloadWorker worker, string message)
        {
            // The first bundle whose resource id is in the target path supplies the catalog. With
            // no match, the error is still raised, with a null catalog id.
            var bundle = (await Data.All.Bundles.GetAll()).FirstOrDefault(b => Targets(worker, b.ResourceId));
            _eventGenerator.EventGenerator.Rise_DownloadError(bundle?.Catalog.Id, message);
        }
    }
}
