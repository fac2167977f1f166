/*
 * Reads and writes lease licenses in the licenses table. Licenses are keyed by an id combined from
 * lease id and key number. IsExistFor rebuilds that id with LeaseLicenseItem.MakeId to test
 * whether a license is present without loading the record.
 */
using ContentService.Interfaces;
using ContentService.Portable.Entities;
using ContentService.Portable.Interfaces;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace ContentService.Data
{
    internal class LicensesRepository : ILicensesRepository
    {
        private readonly IEntityTable<LeaseLicenseItem> _table;

        public LicensesRepository(IDataContext dataContext)
        {
            this._table = dataContext.GetLicensesTable();
        }

        public async Task<IEnumerable<LeaseLicenseItem>> GetAll()
        {
            return await _table.SelectAll();
        }

        public async Task<LeaseLicenseItem> Find(string id)
        {
            return await _table.Select(id);
        }

        public async Task<bool> IsExistFor(string leaseId, string keyNumber)
        {
            // A license stored under any id other than MakeId's result for this pair is not found
            // here.
            return await _table.IsExists(LeaseLicenseItem.MakeId(leaseId, keyNumber));
        }

        public async Task Store(LeaseLicenseItem license)
        {
            await _table.Insert(license, true);
        }
    }
}
