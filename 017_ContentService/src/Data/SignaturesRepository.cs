/*
 * Reads and writes bundle signatures in the signatures table, the same table BundlesRepository
 * queries by combined bundle and key id. Lookups go by signature id or by bundle.
 */
using DalraRex;
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class SignaturesRepository : ISignaturesRepository
    {
        private readonly IEntityTable<SignatureItem> _table;

        public SignaturesRepository(IDataContext dataContext)
        {
            this._table = dataContext.GetSignaturesTable();
        }

        public async Task<IEnumerable<SignatureItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<SignatureItem> Find(string id)
        {
            return await _table.Select(id);
        }

        public async Task<IEnumerable<SignatureItem>> FindByBundle(string bundleId)
        {
            IEnumerable<SignatureItem> signatures = await _table.SelectAll();
            // Loads every signature and filters in memory by BundleId; an unknown bundle id gives
            // an empty sequence, not null.
            return signatures.Where(s => string.Equals(s.BundleId, bundleId));
        }

        public async Task Store(SignatureItem item)
        {
            await _table.Insert(item, true);
        }
    }
}
