/*
 * Maps resource ids to file paths through the path builder, then reads, writes and checks those
 * files through the file storage. Checksum results are cached per instance: once an id's CRC32
 * matches, it is reported valid without recomputing until its file is found missing. Download
 * workers are kept in a static dictionary guarded by a static lock, so all instances share one
 * worker per resource id. The constructor registers each instance with ServiceGarbageCollector.
 */
using DalraRex;
using ContentService.AppMetrics;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service;
using ContentService.Service.Logger;
using ContentService.Service.Workers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class ResourceStorage : IResourceStorage, IGarbageable
    {
        private static readonly object _wslock = new object();
        /// <summary>
        /// Static, so this registry and its lock are shared by every ResourceStorage instance;
        /// SetResourceWorker and GetResourceWorker both take the lock.
        /// </summary>
        private static readonly IDictionary<string, IDownloadWorker> _workers = new Dictionary<string, IDownloadWorker>();

        private IServicePathBuilder _pathBuilder;
        private IFilesStorage _fileSystem;
        /// <summary>
        /// Ids whose file has matched its expected CRC32; this set belongs to this instance only
        /// and is not guarded by the lock.
        /// </summary>
        private readonly ISet<string> _checksums = new HashSet<string>();

        public ResourceStorage(IServicePathBuilder pathBuilder, IFilesStorage fileSystem)
        {
            this._pathBuilder = pathBuilder;
            this._fileSystem = fileSystem;
            ServiceGarbageCollector.Register(this);
        }

        public async Task<bool> IsExists(ResourceRef resource)
        {
            string path = _pathBuilder.FormatPathTo(resource.Id);
            return await _fileSystem.IsExists(path);
        }

        public async Task<ChecksumResult> IsChecksumValid(ResourceRef resource, String crc32)
        {
            var path = _pathBuilder.FormatPathTo(resource.Id);
            if (!await _fileSystem.IsExists(path))
            {
                // A missing file drops any cached result, so a file downloaded again is hashed
                // again.
                _checksums.Remove(resource.Id);
                return ChecksumResult.Invalid;
            }

            // The cached result does not look at the crc32 argument, so an id once validated
            // reports Valid whatever checksum is passed later.
            if (_checksums.Contains(resource.Id))
            {
                return ChecksumResult.Valid; // Already checked
            }

            try
            {
                string calculatedCrc32 = await _fileSystem.GetCrc32(path); // Calculate crc32
                if (string.Equals(calculatedCrc32, crc32))
                {
                    _checksums.Add(resource.Id);
                    return ChecksumResult.Valid;
                }
            }
            catch (Exception exc) // Files busy or error while search - skip
            {
                // Errors while hashing, such as a busy file, are counted in metrics and give
                // Unknown without caching, so the next call tries again.
                MetricsAggregator.Increment(exc);
                return ChecksumResult.Unknown;
            }

            // A mismatch is not cached either, so each call on a wrong file recomputes the CRC32.
            return ChecksumResult.Invalid;
        }

        public async Task<Stream> GetResourceStream(ResourceRef resource)
        {
            string path = _pathBuilder.FormatPathTo(resource.Id);
            return await _fileSystem.Open(path);
        }

        public async Task<string> GetResourceNativePath(ResourceRef resource)
        {
            return _pathBuilder.FormatPathTo(resource.Id);
        }

        public async Task SetResourceWorker(StorageFileItem item, IDownloadWorker worker)
        {
            lock (_wslock)
            {
                // Replaces any worker already registered for the same id.
                _workers[item.Id] = worker;
            }
        }

        public async Task<IDownloadWorker> GetResourceWorker(ResourceRef resource)
        {
            lock (_wslock)
            {
                // Returns null when no worker has been set for the id.
                return _workers.ContainsKey(resource.Id) ? _workers[resource.Id] : null;
            }
        }

        public async Task<byte[]> GetResourceData(ResourceRef resource)
        {
            // Null means either no file or no stream, and the result alone does not tell which.
            if (!await IsExists(resource))
            {
                return null;
            }

            using (var stream = await GetResourceStream(resource))
            {
                if (stream == null)
                {
                    ServiceLog.Debug("resource stream aquire fail: {0}", resource.Id);
                    return null;
                }
                var size = stream.Length;
                // The buffer is sized from the stream length, so the whole file is held in memory;
                // if the stream ends early, the unread tail stays zero.
                var bytes = new Byte[size];
                // Read repeats until the buffer is full or the stream ends.
                var read = 0;
                while (read < bytes.Length)
                {
                    var count = stream.Read(bytes, read, bytes.Length - read);
                    if (count <= 0)
                    {
                        break;
                    }
                    read += count;
                }
                return bytes;
            }
        }

        public async Task<string> GetResourceTorrentPath(ResourceRef resource)
        {
            return _pathBuilder.FormatTorrentPath(resource.Id);
        }

        public async Task WriteFile(string path, byte[] data)
        {
            using (var stream = await _fileSystem.Create(path))
            {
                if (stream == null)
                {
                    // When the file cannot be created, the data is dropped with no error.
                    return;
                }

                stream.Write(data, 0, data.Length);
            }
        }

        public async Task GarbageCleanup()
        {
        }
    }
}
