/*
 * Declares software key lookups: list all keys, fetch one by key number, or read its raw data
 * bytes.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IKeysProvider
    {
        Task<IEnumerable<SoftwareKey>> Get();

        Task<SoftwareKey> Get(string keyNumber);

        Task<byte[]> GetData(string keyNumber);
    }
}
