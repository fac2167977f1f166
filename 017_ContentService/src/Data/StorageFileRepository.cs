/*
 * Thin access to the storage file table that lists all records, looks one up by id, saves one or
 * removes one by id. Each method makes a single awaited table call.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class StorageFileRepository : IStorageFileRepository
    {
        private IEntityTable<StorageFileItem> _table;

        public StorageFileRepository(IDataContext dataContext)
        {
            _table = dataContext.GetStorageFileTable();
        }

        public async Task<IEnumerable<StorageFileItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<StorageFileItem> Find(string id)
        {
            // No default record is created here, so an unknown id returns whatever the table's
            // Select gives.
            return await _table.Select(id);
        }

        public async Task Store(StorageFileItem item)
        {
            await _table.Insert(item, true);
        }

        public async Task Remove(string id)
        {
            await _table.Remove(id);
        }
    }
}
