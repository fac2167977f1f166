/*
 * Chooses the download worker that fetches a storage file into its local resource path. The direct
 * link supplied by the service is always wrapped in a WebDownloadWorker. When the cache-server
 * config is enabled, a second worker aimed at the cache server is built for the same path, and the
 * two are combined into a DownloadWorkersChain with the cache worker passed first. Configuration
 * is read again on every call, so a change applies to the next worker created.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Logger;
using ContentService.Service.Workers;
using Portable.Core.Enums;
using Portable.Core.Models;
using System;
using System.Threading.Tasks;

namespace ContentService.Service
{
    class DownloadWorkersFactory : IDownloadWorkersFactory
    {
        private const UInt64 MagicWebDownloadLimit = 15833497600;
        private UInt64 _wwwLimit;
        IResourceStorage _storage;
        IServiceConfigurationRepository _config;

        public DownloadWorkersFactory(IResourceStorage storage, IServiceConfigurationRepository config, UInt64 wwwLimit=MagicWebDownloadLimit)
        {
            _wwwLimit = wwwLimit;
            _storage = storage;
            _config = config;
        }
        public async Task<IDownloadWorker> CreateWorkerFor(StorageFileItem file)
        {
            var cfg=await _config.GetDownloadConfig();
            if (cfg.Method == DownloadMethod.Manual)
            {
                UInt64 fsize = Convert.ToUInt64(file.Size);
            }
            string directUri = file.DownloadLink; //service already returned us the link to resource
            var toPath = await _storage.GetResourceNativePath(file.ResourceId);
            var path = toPath;
            IDownloadWorker directWorker = new WebDownloadWorker(directUri, path, file.EntityInfo);
            var ccfg = await _config.GetCacheServer();
            if (ccfg.Enable)
            {
                // The URI is http, then the configured address and port, then /file/ and the
                // resource id. For example, port 8080 and resource r1 end in :8080/file/r1.
                string cacheUri = string.Format("http://{0}:{1}/file/{2}", ccfg.Address, ccfg.Port, file.ResourceId);
                IDownloadWorker cachedWorker = new WebDownloadWorker(cacheUri, path, file.EntityInfo);
                ServiceLog.Debug("DownloadWorkers Chain For {2}. Cached: {0}  Direct {1}", new object[] {cacheUri, directUri, file.EntityInfo.Kind});
                // Both workers write to the same local path. Only the chain is returned, so the
                // direct worker is not handed out on its own in this case.
                return new DownloadWorkersChain(cachedWorker, directWorker);
            }

            ServiceLog.Debug("WebDownloadWorker {1} {0}", directUri, file.EntityInfo.Kind);
            return directWorker;
        }

        /// <summary>
        /// Builds a CompletedWorker from the file's link, local path and size without reading any
        /// configuration. The size conversion to Int64 throws if the value cannot be represented as
        /// an Int64.
        /// </summary>
        public async Task<IDownloadWorker> CreateIndicationOnlyWorker(StorageFileItem file)
        {
            var uri = file.DownloadLink;
            var path = await _storage.GetResourceNativePath(file.ResourceId);
            var toPath = path;
            return new CompletedWorker(uri, toPath, file.EntityInfo, Convert.ToInt64(file.Size));
        }
    }
}
