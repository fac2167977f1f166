/*
 * Serves entries of zip-style bundle files, addressed by URIs whose path ends in one of two bundle
 * extensions. Each public call runs GetResource on the thread pool. GetResource splits the URI
 * into a bundle path and an inner file path, opens the bundle through a shared cache, and builds a
 * ResourceResult with properties, bytes or a stream. The cache dictionary is guarded by a lock on
 * the instance. OpenBundle refreshes an entry's access time, and each GetResource call that opens
 * a bundle then schedules CloseBundleLater, which closes the bundle once it has been idle longer
 * than CacheTimeMs. Exceptions raised after the file-existence check become UnknownError results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Pelteno.ContainerManager.Bundles;
using Pelteno.ContainerManager.Helpers;
using Pelteno.ContainerManager.KeySources;
using Pelteno.ContainerManager.Structures;
using Client.Windows.Common.DataProviders.Helpers;

namespace Client.Windows.Common.DataProviders
{
    // Класс занимающийся загрузкой данных документа из пакета 
    // Кеширует открытые пакеты, закрывая их через определенное время неиспользования (CacheTimeMs)
    internal class BundleFileDataProvider : IResourceDataProvider
    {
        #region Singleton

        /// <summary>
        /// Shared instance; the constructor is also public, and each instance keeps its own cache.
        /// </summary>
        public static BundleFileDataProvider Instance = new BundleFileDataProvider();

        #endregion

        #region Public members

        /// <summary>
        /// Idle time in milliseconds before a cached bundle is closed, and also the delay
        /// CloseBundleLater waits before checking. It is static and read again at check time, so
        /// changing it affects checks already pending.
        /// </summary>
        public static int CacheTimeMs = 3000;

        #endregion

        #region Private members

        /// <summary>
        /// Open bundles keyed by the exact path string from GetBundlePathFromUri, so two spellings
        /// of the same file get separate entries.
        /// </summary>
        private readonly IDictionary<String, CachedBundle> _bundles = new Dictionary<String, CachedBundle>();

        #endregion

        #region Constructor

        public BundleFileDataProvider()
        {
        }

        #endregion

        #region IResourceDataProvider methods

        /// <summary>
        /// Info requests ask GetResource for properties only; both range bounds are -1, meaning no
        /// range.
        /// </summary>
        public Task<ResourceResult> GetResourceInfo(Uri resourceUri)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    return GetResource(resourceUri, true, false, false, -1, -1);
                });
        }

        public Task<ResourceResult> GetResourceData(Uri resourceUri)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    return GetResource(resourceUri, true, true, false, -1, -1);
                });
        }

        /// <summary>
        /// Stream requests get a MemoryStream over the entry's bytes; the copy step fills Data as
        /// well.
        /// </summary>
        public Task<ResourceResult> GetResourceStream(Uri resourceUri)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    return GetResource(resourceUri, true, false, true, -1, -1);
                });
        }

        public Task<ResourceResult> GetResourceRemoteStream(Uri resourceUri)
        {
            return GetResourceStream(resourceUri);
        }

        // Получить поток по адресу с указанными отсечками 
        public Task<ResourceResult> GetResourceStreamRange(Uri resourceUri, long from, long to)
        {
            return Task.Factory.StartNew(
                () =>
                {
                    // from and to pass through unchanged; -1 in either marks that bound as absent,
                    // and GetResource resolves it against the entry length.
                    return GetResource(resourceUri, true, false, true, from, to);
                });
        }

        #endregion

        #region Private methods

        // Получить указанное содержимое объекта по адресу
        private ResourceResult GetResource(Uri resourceUri, bool withInfo, bool withData, bool withStream, long from, long to)
        {
            // A URI without a bundle extension yields null, and a path missing on disk is rejected
            // here, before any bundle is opened or cached.
            BundlePath bpath = GetBundlePathFromUri(resourceUri);
            if (bpath == null || !File.Exists(bpath.PathToBundle))
            {
                return new ResourceResult { Status = ResourceResultStatus.NotFound };
            }

            try
            {
                // Comes from the cache when the same path is still open; otherwise the bundle is
                // loaded and added. A load that throws goes to the outer catch without scheduling
                // a close.
                Bundle bundle = OpenBundle(bpath.PathToBundle);
                try
                {
                    BundleClient client = new BundleClient(bundle);

                    // The redirect address is the URI text plus "/" plus the main file name, which
                    // parses back into the same bundle with that name as the inner file.
                    if (String.IsNullOrEmpty(bpath.PathToFile))
                    {
                        // В случае если файл пакета ресурса не указан редиректим на главный файл с пакете
                        return new ResourceResult { Status = ResourceResultStatus.Moved, Address = resourceUri + "/" + client.MainFile.Name };
                    }

                    // The name must match an entry exactly as normalised by GetBundlePathFromUri,
                    // with no leading dot or slash.
                    if (bundle.getFileNames().Contains(bpath.PathToFile))
                    {
                        
                        BundleFile bfile = client[bpath.PathToFile];
                    
                        var result = new ResourceResult { Status = ResourceResultStatus.Ok, Address = resourceUri.ToString() };

                        if (withInfo)
                        {
                            var properties = new Dictionary<String, Object>();
                            properties.Add("size", bfile.Size);
                            // The MIME type comes from the extension of the URI's local path,
                            // which for an inner file is that file's own extension.
                            String ext = Path.GetExtension(resourceUri.LocalPath);
                            String type =MimeTypeMap.GetMimeType(ext);
                            properties.Add("type", type);
                            properties.Add("title", bfile.Title);
                            result.Properties = properties;
                        }

                        // Both flags share one copy: the entry is read fully into memory, and its
                        // source stream is closed even if copying fails.
                        if (withStream | withData)
                        {
                            var stream = new MemoryStream();
                            Stream source = bfile.GetStream();
                            try
                            {
                                source.CopyTo(stream);
                                result.Data = stream.ToArray();
                            }
                            finally
                            {
                                source.Close();
                            }
                            
                            // При возвращении потока возвращаем указуанный диапазон
                            stream.Position = 0;
                            // Missing bounds are resolved against the entry length. With 1000
                            // bytes, from 200 and to -1 give 200..999; from -1 and to 100 give
                            // from 1000-100-1 = 899 and to 999; both -1 give 0..999.
                            int length = (int)stream.Length;
                            if (to == -1 && from != -1)
                            {
                                to = length - 1;
                            }
                            else if (to != -1 && from == -1)
                            {
                                from = length - to - 1;
                                to = length - 1;
                            }
                            else if (from == -1 && to == -1)
                            {
                                from = 0;
                                to = length - 1;
                            }

                            // Clamping keeps from within 0..length-1 and to between from and
                            // length-1; for example, from 5000 with to -1 on 1000 bytes ends as
                            // 999..999.
                            from = Math.Max(from, 0);
                            from = Math.Min(from, length - 1);
                            to = Math.Max(to, from);
                            to = Math.Min(to, length - 1);

                            // Если указана не вся длина
                            if (from != 0 || to != length - 1)
                            {
                                stream.Position = from;
                                result.Properties.Add("Content-Range", String.Format("bytes {0}-{1}/{2}", from, to, length));
                            }

                            if (withStream)
                            {
                                // The MemoryStream is handed to the caller undisposed.
                                result.DataStream = stream;    
                            }

                            if (withData)
                            {
                                // ToArray ignores Position, so Data holds the whole entry even
                                // when a range was resolved.
                                result.Data = stream.ToArray();
                            }
                            
                        }

                        return result;
                    }
                    
                    return new ResourceResult
                    {
                        Status = ResourceResultStatus.NotFound,
                        Address = resourceUri.ToString(),
                        Properties = new Dictionary<String, Object>
                        {
                            {"error", String.Format("File {0} not found", bpath.PathToFile)}
                        }
                    };
                }
                finally
                {
                    // Runs for found, missing and redirected entries alike, so every use schedules
                    // its own idle check.
                    CloseBundleLater(bpath.PathToBundle);
                }
            }
            catch (Exception e)
            {
                // Error results carry the exception message under "error" and have no Address.
                return new ResourceResult { Status = ResourceResultStatus.UnknownError, Properties = new Dictionary<String, Object> { { "error", e.Message } } };
            }
        }

        /// <summary>
        /// The parsed URI: the on-disk bundle path and the entry name inside it, which is empty
        /// when the URI names only the bundle.
        /// </summary>
        private class BundlePath
        {
            public String PathToBundle { get; set; }
            public String PathToFile { get; set; }
        }

        /// <summary>
        /// LastAccess is set on creation and on each reuse in OpenBundle, not when a request
        /// finishes.
        /// </summary>
        private class CachedBundle
        {
            public Bundle Bundle { get; set; }
            public DateTime LastAccess { get; set; }
            public void UpdateLastAccess()
            {
                LastAccess = DateTime.Now;
            }
        }

        // Класс выделяющий путь до бандла и путь до файла из URI 
        private BundlePath GetBundlePathFromUri(Uri uri)
        {
            String fullUrl = uri.ToString();

            // The greedy bundle group ends at the last occurrence of a bundle extension in the URI
            // text. The scheme and its slashes are dropped, and the file group stops before the
            // first "?" or "#", so query and fragment are ignored.
            Regex regex = new Regex(@"\w+:/+(?<bundle>.*\.(pelteno|obbetro))/*(?<file>[^\?^#]*)" );
            var match = regex.Match(fullUrl);
            if (match.Success)
            {
                String pureBundlePath = match.Groups["bundle"].Value;

                // Workaround for windows issue with //C:/
                if (Environment.OSVersion.Platform != PlatformID.Unix)
                {
                    // A one-letter first segment is taken as a drive letter, so "C/docs/b" becomes
                    // "C:/docs/b".
                    String[] splitted = pureBundlePath.Split('/');
                    if (splitted[0].Length == 1) splitted[0] = splitted[0] + ":";
                    pureBundlePath = String.Join("/", splitted);
                    // A non-empty host means the first segment was a server name, so "srv/share/b"
                    // becomes "//srv/share/b".
                    if (!String.IsNullOrEmpty(uri.Host))
                    {
                        pureBundlePath = "//" + pureBundlePath;
                    }
                }
                else
                {
                    // On Unix the slashes the pattern skips hold the root of the absolute path.
                    pureBundlePath = "/" + pureBundlePath;
                }


                BundlePath bpath = new BundlePath();
                bpath.PathToBundle = pureBundlePath;
                // Doubled slashes collapse, then leading dots and slashes are trimmed, so
                // "./img//p.png" becomes "img/p.png".
                bpath.PathToFile = match.Groups["file"].Value.Replace("//", "/").TrimStart('.').TrimStart('/');

                return bpath;
            }

            // No match means the URI names no bundle; GetResource turns this into NotFound.
            return null;
        }

        // Открыть бандл по указанному пути из кеша или создать новый
        private Bundle OpenBundle(String path )
        {
            // The instance lock serialises cache access with the delayed close in
            // CloseBundleLater. Loading a new bundle happens inside the lock, so other requests
            // wait meanwhile.
            lock (this)
            {
                CachedBundle cachedBundle;
                if (_bundles.ContainsKey(path))
                {
                    cachedBundle = _bundles[path];
                    cachedBundle.UpdateLastAccess();
                }
                else
                {
                    var bundle = BundleFactory.GetInstance().createBundle("ZIP/NULL/JSON", true, new NullKeySource());
                    bundle.load(path);
                    cachedBundle = new CachedBundle { Bundle = bundle, LastAccess = DateTime.Now };
                    _bundles.Add(path, cachedBundle);
                }
                return cachedBundle.Bundle;
            }
        }

        // Закрыть бандл через время из кеша
        private void CloseBundleLater(String path)
        {
            // Each call starts its own delayed task, which sleeps on a pool thread.
            Task.Factory.StartNew(
                () =>
                {
                    Thread.Sleep(CacheTimeMs);
                    lock (this)
                    {
                        if (_bundles.ContainsKey(path))
                        {
                            CachedBundle bundle = _bundles[path];
                            // With 3000 ms, a request at 0 ms and a reuse at 2000 ms work like
                            // this: the first check, near 3000 ms, sees about 1000 ms idle and
                            // keeps the bundle; the second, near 5000 ms, closes it once the gap
                            // exceeds CacheTimeMs.
                            if ((DateTime.Now - bundle.LastAccess).TotalMilliseconds > CacheTimeMs)
                            {
                                bundle.Bundle.close();
                                _bundles.Remove(path);
                            }
                        }
                    }
                });
        }

        #endregion
    }
}
