/*
 * Declares catalog lookups: list all catalogs or fetch one by id, and get a catalog's cover URL or
 * check that a cover exists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IContentItemProvider
    {
        Task<IEnumerable<Catalog>> Get();

        Task<Catalog> Get(string catalogId);

        Task<string> GetCoverUrl(string catalogId);

        Task<bool> CoverExists(string catalogId);
    }
}
