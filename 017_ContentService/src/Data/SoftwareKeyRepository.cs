/*
 * Thin wrapper over the software key table: it lists all keys, looks one up by id and writes a key
 * back.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class SoftwareKeyRepository : ISoftwareKeyRepository
    {
        private readonly IEntityTable<SoftwareKeyItem> _table;

        public SoftwareKeyRepository(IDataContext dataContext)
        {
            _table = dataContext.GetSoftwareKeysTable();
        }

        public async Task<IEnumerable<SoftwareKeyItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<SoftwareKeyItem> Find(string keyId)
        {
            return await _table.Select(keyId);
        }

        public async Task Store(SoftwareKeyItem softwareKey)
        {
            // Writing an existing key goes through the same Insert call with the flag set, as the
            // other repositories do for updates.
            await _table.Insert(softwareKey, true);
        }
    }
}
