/*
 * Exposes catalogs read-only by deriving them from stored leases, building each CatalogItem from a
 * lease's Catalog. No separate catalog table is read, and storing a catalog is rejected.
 */
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using ContentService.Service.Logger;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class CatalogRepository : ICatalogRepository
    {
        private readonly IEntityTable<LeaseItem> _leases;

        public CatalogRepository(IDataContext dataContext)
        {
            this._leases = dataContext.GetLeasesTable();
        }

        public async Task<IEnumerable<CatalogItem>> GetAll()
        {
            // Yields one item per lease, so two leases of the same catalog give two entries.
            return (await _leases.SelectAll()).Select(l => CatalogItem.From(l.Catalog));
        }

        public async Task<CatalogItem> Find(string catalogId)
        {
            // Returns the catalog of the first lease whose catalog id matches, or null when none
            // does.
            return (await _leases.SelectAll()).Where(l => string.Equals(l.Catalog.Id, catalogId))
                                              .Select(l => CatalogItem.From(l.Catalog))
                                              .FirstOrDefault();
        }

        public Task Store(CatalogItem item)
        {
            throw new NotSupportedException();
        }
    }
}
