using System;
using System.Threading.Tasks;
using DalraRex;
using Client.AppServices.Portable.Interfaces;
using Client.Core.Classes;
using Client.Core.Portable.Classes;
using Client.Core.Portable.Interfaces;
using Client.Data;
using Client.Data.Classes;
using Client.Data.Interfaces;
using Client.Data.Portable;
using Client.DataProviders.Portable.Classes.RestApi;
using Client.DataProviders.Portable.Interfaces;
using Client.REST;
using Client.REST.Exceptions;
using Client.REST.Interfaces;
using Client.Windows.Common.Services;
using Portable.Core.Models;

namespace Client.Windows.Common.ContentService
{
    internal class ContentServiceClient : IContentClientService
    {
        private const string ServiceUrl = "http://localhost:60119";

        private readonly IAccountInfo _currentAccount;

        private readonly IAuthorizationProvider _authorizationProvider;
        private readonly IProfileProvider _profileProvider;
        private readonly ILeaseProvider _leaseProvider;
        private readonly IKeysProvider _keysProvider;
        private readonly IContentItemProvider _catalogProvider;
        private readonly IBundleProvider _bundleProvider;
        private readonly IBundleFileProvider _bundleFileProvider;
        private readonly IServiceConfigurationProvider _serviceProxyProvider;
        private readonly IPackageCodesProvider _packagesCodesProvider;
        private readonly IStateProvider _stateProvider;
        private readonly IContentUsageTracker _contentUsageTracker;
        private readonly ICheckConnectionProvider _checkConnectionProvider;
       
        private readonly IAppEnvironment _appEnvironment;
        private readonly IAppState _appState;

        private readonly IOAuth2Provider _oAuth2;

        private readonly IContentServiceEventMonitor _eventMonitor;

        private readonly IUriTranslator _uriTranslator;

        public ContentServiceClient(IConnectionTestService connectionTestService)
        {
            var settings = new AppSettings()
            {
                ServiceUri = ContentServiceClient.ServiceUrl
            };
            IInternalHttpResponseValidator validator = new global::Client.DataProviders.Portable.Classes.RestApi.InternalHttpResponseValidator();
            var restService = new RestService(settings, validator);
            
            _currentAccount = new AccountInfo();

            _eventMonitor = new ContentServiceEventMonitor(settings.SignalRUri);
            var fileManager = new FileManager();
            _appEnvironment = new AppEnvironment(fileManager);
            _appState = new AppState(_appEnvironment, fileManager);
            _oAuth2 = new OAuth2Provider("<client-id>", "<client-secret>", _currentAccount, _appState, OAuth2Provider_TokenUpdateCallback);

            _uriTranslator = new UriTranslator();
            _checkConnectionProvider = new RestApiCheckConnectionProvider(restService, connectionTestService);
            _contentUsageTracker = new RestApiContentUsageTracker(restService);
            _stateProvider = new RestApiStateProvider(restService);
            _packagesCodesProvider = new RestApiPackageCodesProvider(restService);
            _serviceProxyProvider = new RestApiConfigurationProvider(restService);
            _bundleFileProvider = new RestApiBundleFileProvider(restService);
            _bundleProvider = new RestApiBundleProvider(restService);
            _catalogProvider = new RestApiContentItemProvider(restService);
            _keysProvider = new RestApiKeysProvider(restService);
            _leaseProvider = new RestApiLeaseProvider(restService);
            _profileProvider = new RestApiProfileProvider(restService);
            _authorizationProvider = new RestApiAuthProvider(restService, _currentAccount);
            ChatProvider = new RestApiChatProvider(restService);
        }

        public IAccountInfo CurrentAccount
        {
            get
            {
                return _currentAccount;
            }
        }

        public IAuthorizationProvider AuthorizationProvider
        {
            get
            {
                return _authorizationProvider;
            }
        }

        public IProfileProvider ProfileProvider
        {
            get
            {
                return _profileProvider;
            }
        }

        public ILeaseProvider LeaseProvider
        {
            get
            {
                return _leaseProvider;
            }
        }

        public IKeysProvider KeysProvider
        {
            get
            {
                return _keysProvider;
            }
        }

        public IContentItemProvider CatalogProvider
        {
            get
            {
                return _catalogProvider;
            }
        }

        public IBundleProvider BundleProvider
        {
            get
            {
                return _bundleProvider;
            }
        }

        public IBundleFileProvider BundleFileProvider
        {
            get
            {
                return _bundleFileProvider;
            }
        }

        public IServiceConfigurationProvider ServiceProxyProvider
        {
            get
            {
                return _serviceProxyProvider;
            }
        }

        public IPackageCodesProvider PackagesCodesProvider
        {
            get
            {
                return _packagesCodesProvider;
            }
        }

        public IStateProvider StateProvider
        {
            get
            {
                return _stateProvider;
            }
        }

        public IContentUsageTracker ContentUsageTracker
        {
            get
            {
                return _contentUsageTracker;
            }
        }

        public ICheckConnectionProvider CheckConnectionProvider
        {
            get
            {
                return _checkConnectionProvider;
            }
        }

        public IChatProvider ChatProvider
        {
            get;
        }

        public IAppEnvironment AppEnvironment
        {
            get
            {
                return _appEnvironment;

            }
        }

        public IAppState AppState
        {
            get
            {
                return _appState;
            }
        }

        public IOAuth2Provider OAuth2
        {
            get
            {
                return _oAuth2;
            }
        }

        public IContentServiceEventMonitor EventMonitor
        {
            get
            {
                return _eventMonitor;
            }
        }

        public IUriTranslator UriTranslator
        {
            get { return _uriTranslator; }
        }

        private async Task OAuth2Provider_TokenUpdateCallback()
        {
            
                if (_currentAccount != null)
                {
                    try
                    {
                        var accountId = _currentAccount.Account.Id; // Hope that CurrentAccount is not null
                        var token = this._appState.Token;

                        await _profileProvider.Create(accountId, token, "<client-secret>", "<client-id>",
                            new AuthStub() { Type = Portable.Core.Enums.AuthorizationType.None });

                        PostAuthorizationRequest request = new PostAuthorizationRequest()
                        {
                            AccountId = _currentAccount.Account.Id,
                            ObbetroToken = token
                        };

                        await _authorizationProvider.Authorize(request);
                    }
                    catch (Exception)
                    {
                        // Ignore profile creation and authorization errors
                    }
                }
            
            
        }


        public class RestApiCheckConnectionProvider : ICheckConnectionProvider
        {
            private readonly IRestService _restApi;
            private readonly IConnectionTestService _connectionTestService;

            public RestApiCheckConnectionProvider(IRestService restApi, IConnectionTestService connectionTestService)
            {
                this._restApi = restApi;
                this._connectionTestService = connectionTestService;
            }

            public async Task<bool> CheckConnectionToService()
            {
                try
                {
                    await this._restApi.Post<object>("api/state/ping", null);
                    return true;
                }
                catch (ClientRestBaseException)
                {
                    return false; // REST api is not available
                }
            }

            #if WPF
            #pragma warning disable CS1998 // Asynchronous method lacks 'await' operators and will run synchronously
            #endif
            public async Task<bool> CheckConnectionToWeb()
            {
                try
                {
                    return this._connectionTestService.IsOnline == true;
                }
                catch (ClientRestBaseException)
                {
                    return false;
                }
            }
            #if WPF
            #pragma warning restore CS1998 // Asynchronous method lacks 'await' operators and will run synchronously
            #endif

        }
    }
}
