/*
 * Keeps one open bundle reader per file path so repeated requests for the same path share it.
 * Create either refreshes and returns the cached reader or builds a new one and stores it;
 * CloseReader closes and drops one entry on request; GarbageCleanup closes and drops entries left
 * idle longer than the standby time. All three read and change the shared dictionary only while
 * holding the same lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using ContentService.Interfaces;
using ContentService.Service;

namespace ContentService.Bundles
{
    public class BundleReaderFactory : IBundleReaderFactory, IGarbageable
    {
        /// <summary>
        /// Idle limit measured from the last time Create built or returned the entry; with five
        /// minutes, an entry last used six minutes ago is closed on the next cleanup pass.
        /// </summary>
        private readonly TimeSpan _readerStandbyTime;
        private readonly object _cacheLock = new object();

        //используем путь файла как ключ
        //файлы у нас именуются с версией так что это естественный и жесткий ключ
        private readonly Dictionary<string, CacheItem> _cache = new Dictionary<string, CacheItem>();

        public BundleReaderFactory(TimeSpan readerStandbyTime)
        {
            _readerStandbyTime = readerStandbyTime;
            // Registers this instance with the service garbage collector as an IGarbageable.
            ServiceGarbageCollector.Register(this);
        }

        public async Task<IBundleReader> Create(string path)
        {
            lock (_cacheLock)
            {
                // A hit refreshes the last-use time, so a reader that is requested often keeps
                // escaping the idle sweep.
                if (_cache.ContainsKey(path))
                {
                    _cache[path].Touch();

                    return _cache[path].Reader;
                }

                var item = new CacheItem(new BundleReaderImpl(path), path);

                _cache.Add(path, item);

                return item.Reader;
            }
        }

        public async Task GarbageCleanup()
        {
            lock (_cacheLock)
            {
                // Keys are first collected into a list because removing from a Dictionary while
                // enumerating it throws.
                var gone = _cache.Where(de => DateTime.UtcNow.Subtract(de.Value.LastUsedAt) > _readerStandbyTime).Select(de => de.Key).ToList();

                foreach (var key in gone)
                {
                    //принудительно закрываем 
                    _cache[key].Reader.Close().Wait();
                    _cache.Remove(key);
                }
            }
        }

        public async Task CloseReader(string path)
        {
            lock (_cacheLock)
            {
                if (_cache.ContainsKey(path))
                {
                    _cache[path].Reader.Close().Wait();
                    _cache.Remove(path);
                }
            }
        }

        private class CacheItem
        {
            public CacheItem(IBundleReader reader, string version)
            {
                Reader = reader;
                CreatedAt = DateTime.UtcNow;
                LastUsedAt = DateTime.UtcNow;
                Version = version;
            }
            public DateTime CreatedAt { get; private set; }
            public DateTime LastUsedAt { get; private set; }
            public IBundleReader Reader { get; private set; }
            public string Version { get; private set; }

            public void Touch()
            {
                LastUsedAt = DateTime.UtcNow;
            }
        }
    }
}
