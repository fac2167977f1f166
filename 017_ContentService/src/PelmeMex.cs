using System;
using System.Threading.Tasks;
using ContentService.Bundles;
using ContentService.Controllers;
using ContentService.Data;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using ContentService.Service;
using ContentService.Service.Logger;
using ContentService.Stubs;
using global::Portable.Logger.Interfaces;

namespace ContentService
{
    /// <summary>
    /// The content service: its data, configuration, sessions, cloud APIs, download workers and
    /// controllers, as the web application, the tasks and the tools use them.
    /// </summary>
    public class PelmeMex
    {
        private readonly EventGeneratorRef _eventGenerator = new EventGeneratorRef { EventGenerator = new StubEventGenerator() };
        private readonly ISessionRepository _sessions;

        internal readonly IServicePathBuilder PathBuilder;
        internal readonly IWorkersPool WorkersPool;
        internal readonly IDownloadWorkersFactory DownloadWorkers;
        internal readonly IBundleReaderFactory BundleReaders;
        internal readonly IAccessTokenGenerator TokenGenerator;
        internal readonly ObbetroUserInformer UserInformer;

        public PelmeMex(IServicePathBuilder pathBuilder, IFilesStorage filesStorage, IDataContext dataContext)
        {
            PathBuilder = pathBuilder;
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

        internal EventGeneratorRef EventGenerator
        {
            get { return _eventGenerator; }
        }

        public void SetEventGenerator(IContentServiceEventGenerator generator)
        {
            _eventGenerator.EventGenerator = generator;
        }

        public bool IsTokenValid(string token)
        {
            return !string.IsNullOrEmpty(token) && _sessions.Find(token).Result != null;
        }

        public async Task<SessionContext> GetSession(string token)
        {
            return await _sessions.Find(token);
        }

        public async Task Ping()
        {
            _eventGenerator.EventGenerator.Rise_Pong();
        }

        public async Task StartScheduler()
        {
        }

        public async Task StopScheduler()
        {
        }
    }
}
