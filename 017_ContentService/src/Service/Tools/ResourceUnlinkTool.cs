/*
 * Removes stored product-catalog and application files that no lease still needs, then stops their
 * running workers. A file becomes a candidate by its kind. It leaves the list when a lease's
 * catalog cover uses its resource id or, for an offline-available lease, when a bundle of that
 * catalog matches a stored file's resource id. Remaining candidates are removed from storage, and
 * any workers for them are stopped and dropped from the pool.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Service.Workers;
using Portable.Core.Models;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Service.Tools
{
    class ResourceUnlinkTool : ContentServiceTool
    {
        private IStorageFileRepository _files;
        private IWorkersPool _pool;
        private ILeasesRepository _leases;
        private IBundlesRepository _bundles;

        public ResourceUnlinkTool(IWorkersPool pool,
            IBundlesRepository bundles, IStorageFileRepository files,
            ILeasesRepository leases)
        {
            _pool = pool;
            _files = files;
            _leases = leases;
            _bundles = bundles;
        }

        protected override async Task RunIt()
        {
            var allFiles = await _files.GetAll();

            var zombies = new List<string>();
            zombies.AddRange(allFiles.Where(f => f.EntityInfo.Kind == DownloadEntityKind.ProductsCatalog || f.EntityInfo.Kind == DownloadEntityKind.Application).Select(f => f.ResourceId));

            foreach (var file in allFiles)
            {
                var leases = await _leases.GetAll();
                foreach (var ease in leases)
                {
                    if (ease.Catalog == null)
                    {
                        continue;
                    }

                    zombies.Remove(ease.Catalog.Cover);
                    if (ease.AvailableOffline)
                    {
                        var bundles = (await _bundles.FindBundlesOf(ease.Catalog.Id))
                            .Where(b => string.Equals(b.ResourceId.ToUpper(), file.ResourceId.ToUpper()));
                        zombies.RemoveAll(rid => bundles.Any(b => string.Equals(rid, b.ResourceId)));
                    }
                }
            }

            foreach (var zombie in zombies)
            {
                _files.Remove(zombie);
            }

            var activeWorkers = await _pool.GetWorkers(zombies.ToArray());
            foreach (var worker in activeWorkers)
            {
                // Each worker is stopped before it is dropped from the pool.
                worker.Stop();
                await _pool.DropThatOne(worker);
            }
        }
    }
}
