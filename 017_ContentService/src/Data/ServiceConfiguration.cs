/*
 * Keeps proxy, download and cache server settings in one settings record stored under a fixed id.
 * Each setter reads the current record, replaces one section, writes the whole record back and
 * then raises the matching event. When no record exists, reads return a new record whose three
 * sections are Unspecified. That record is stored only once a setter runs.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using Portable.Core.Models;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class ServiceConfiguration : IServiceConfigurationRepository
    {
        private readonly IEntityTable<ServiceSettings> _table;

        public event EventHandler<ProxyChangedEventArgs> OnProxyChanged;
        public event EventHandler OnDownloadConfigChanged;
        public event EventHandler OnCacheServerChanged;

        public ServiceConfiguration(IDataContext dataContext)
        {
            this._table = dataContext.GetSettingsTable();
        }

        public async Task<ProxyConfig> GetProxy()
        {
            return (await GetSettings()).ProxyConfig;
        }

        public async Task SetProxy(ProxyConfig config)
        {
            var settings = await GetSettings();
            settings.ProxyConfig = config;
            // No change check here, so every call writes the record and raises OnProxyChanged,
            // even for an identical config.
            await _table.Insert(settings, true);

            OnProxyChanged?.Invoke(this, new ProxyChangedEventArgs(config));
        }

        public async Task<DownloadConfig> GetDownloadConfig()
        {
            return (await GetSettings()).DownloadConfig;
        }

        public async Task SetDownloadConfig(DownloadConfig method)
        {
            var current = await GetDownloadConfig();
            // Only Method is compared, so a config that differs in other fields but has the same
            // method is neither stored nor announced.
            if (current.Method == method.Method)
                return; // Not changed

            var settings = await GetSettings();
            settings.DownloadConfig = method;
            await _table.Insert(settings, true);

            OnDownloadConfigChanged?.Invoke(this, new EventArgs());
        }

        public async Task<CacheServerConfig> GetCacheServer()
        {
            return (await GetSettings()).CacheServer;
        }

        public async Task SetCacheServer(CacheServerConfig cacheServer)
        {
            // A null cache server is ignored and does not clear the stored one.
            if (cacheServer == null)
                return;

            var existing = await GetCacheServer();
            // Change detection relies on CacheServerConfig.Equals against the stored value.
            if (cacheServer.Equals(existing))
                return; // Not changed

            var settings = await GetSettings();
            settings.CacheServer = cacheServer;
            await _table.Insert(settings, true);

            OnCacheServerChanged?.Invoke(this, new EventArgs());
        }

        private async Task<ServiceSettings> GetSettings()
        {
            // Every call reads the table because nothing is cached in this class, so the download
            // and cache setters read the record twice.
            var settings = await _table.Select("{EAFDA2EE-7AE3-4855-B8A1-683B3DFF823F}");
            if (settings == null)
            {
                settings = new ServiceSettings();
                settings.DownloadConfig = DownloadConfig.Unspecified;
                settings.CacheServer = CacheServerConfig.Unspecified;
                settings.ProxyConfig = ProxyConfig.Unspecified;
            }

            return settings;
        }
    }
}
