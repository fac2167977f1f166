/*
 * Routes resource URIs to a data provider chosen by the URI scheme. The constructor builds one
 * instance of each provider, wires the Obbetro provider from the content client's services and the
 * keys service, and fills a scheme table in which several schemes share one instance.
 * GetProviderForResource looks up the scheme and falls back to a new not-found provider for
 * anything unmapped. The HTTP and Obbetro providers are also exposed directly for callers that
 * need their specific interfaces.
 */
using System;
using System.Collections.Generic;
using Client.Windows.Common.DataProviders;

namespace Client.Windows.Common.Services
{
    internal class DataProviderService : IDataProviderService
    {
        private readonly ObbetroDataProvider _obbetroDataProvider;
        private readonly HttpDataProvider _httpDataProvider;
        private readonly FileDataProvider _fileDataProvider;
        private readonly BundleFileDataProvider _bundleFileDataProvider;
        private readonly EpubFileDataProvider _epubFileDataProvider;
        private readonly Dictionary<string, IResourceDataProvider> _providers;

        public DataProviderService(IContentClientService contentClientService, IKeysService keysService)
        {
            _fileDataProvider = new FileDataProvider();
            _bundleFileDataProvider = new BundleFileDataProvider();
            _epubFileDataProvider = new EpubFileDataProvider();
            _obbetroDataProvider = new ObbetroDataProvider(contentClientService.EventMonitor,
                contentClientService.AuthorizationProvider,
                contentClientService.LeaseProvider,
                contentClientService.BundleProvider,
                contentClientService.BundleFileProvider,
                contentClientService.OAuth2,
                contentClientService.CatalogProvider,
                keysService);
            // The HTTP provider is handed this service while the constructor is still running,
            // before _providers is assigned.
            _httpDataProvider = new HttpDataProvider(this);
            _providers = new Dictionary<string, IResourceDataProvider>
            {
                {"aggbundle", _bundleFileDataProvider},
                {"azbundle", _bundleFileDataProvider},
                {"epub", _epubFileDataProvider},
                {"file", _fileDataProvider},
                {"http", _httpDataProvider},
                {"https", _httpDataProvider},
                {"lordarel", _obbetroDataProvider}
            };
        }


        public IHttpDataProvider HttpDataProvider
        {
            get { return _httpDataProvider; }
        }

        public IObbetroDataProvider ObbetroDataProvider
        {
            get { return _obbetroDataProvider; }
        }

        public IResourceDataProvider GetProviderForResource(Uri uri)
        {
            if (_providers.ContainsKey(uri.Scheme))
            {
                return _providers[uri.Scheme];
            }
            return new AllNotFoundDataProvider();
        }
    }
}
