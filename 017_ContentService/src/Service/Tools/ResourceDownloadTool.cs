/*
 * Makes sure each stored file with a resource id has a suitable download worker. Files whose
 * worker is new, pending or cached-valid are left alone. A worker caught mid-download is dropped
 * from the pool and the file is rechecked from scratch. If the file exists with a valid checksum
 * it gets an indication-only worker, and if its checksum is still being verified it is skipped.
 * Otherwise a fresh worker is created, recorded in storage and handed to the pool.
 */
using ContentService.Interfaces;
using ContentService.Service.Workers;
using Portable.Core.Models;

namespace ContentService.Service.Tools
{
    using System.Threading.Tasks;

    internal class ResourceDownloadTool : ContentServiceTool
    {
        private IStorageFileRepository _files;

        private IDownloadWorkersFactory _factory;

        private IResourceStorage _storage;

        private IWorkersPool _pool;

        public ResourceDownloadTool(
            IWorkersPool pool,
            IStorageFileRepository files,
            IResourceStorage storage,
            IDownloadWorkersFactory factory)
        {
            _pool = pool;
            _files = files;
            _factory = factory;
            _storage = storage;
        }

        protected override async Task RunIt()
        {
            var files = await _files.GetAll();
            foreach (var file in files)
            {
                if (file.ResourceId == null)
                {
                    continue;
                }

                var worker = await _storage.GetResourceWorker(file.ResourceId);
                // A worker that is not an IDownloadWorker skips the state check and goes straight
                // to the existence check.
                var active = worker as IDownloadWorker;
                if (active != null)
                {
                    var state = await active.GetState();
                    // States not listed fall through to the existence check without dropping
                    // anything. Example: a Downloading worker is dropped, and the file is then
                    // handled as if it had no worker.
                    switch (state)
                    {
                        case DownloadState.New:
                        case DownloadState.Pending:
                        case DownloadState.Cached_Valid:
                            continue;
                        case DownloadState.Downloading:
                            await _pool.DropThatOne(active);
                            break;
                    }
                }

                // checking does a file exist
                bool exists = await _storage.IsExists(file.ResourceId);
                if (exists)
                {
                    // calculating the checksum
                    var crcState = await _storage.IsChecksumValid(file.ResourceId, file.CRC32);

                    // if it's valid, we create a worker signifing 100% completion, and we're done here
                    if (crcState == ChecksumResult.Valid)
                    {
                        worker = await _factory.CreateIndicationOnlyWorker(file);
                        await _storage.SetResourceWorker(file, worker);
                        continue;
                    }

                    // if status says "verifying" skip this resource
                    if (crcState == ChecksumResult.Verifying)
                    {
                        continue;
                    }
                }

                // all previous steps didn't lead to file completion,
                // so we create a fresh worker for a fresh start
                worker = await _factory.CreateWorkerFor(file);
                // CreateWorkerFor may return null. In that case nothing is recorded or queued, and
                // the storage keeps whatever worker entry it had.
                if (worker != null)
                {
                    await _storage.SetResourceWorker(file, worker);
                    await _pool.TakeCareOf(worker);
                }
            }
        }
    }    
}
