/*
 * Declares lease operations. It can list or fetch leases, set availability, and bind or unbind a
 * lease to a key number. It can read license bytes for one key, or license info in a batch across
 * lease ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface ILeaseProvider
    {
        Task<IEnumerable<Lease>> Get();

        Task<Lease> Get(string leaseId);

        Task<Lease> SetLeaseAvailable(string leaseId, bool state);

        Task<byte[]> GetLicense(string leaseId, string keyNumber);

        Task<LicenseInfo[]> GetAvailableLicenses(string[] leasesIds);

        Task<Lease> Bind(string leaseId, string keyNumber);

        Task<Lease> Unbind(string leaseId, string keyNumber);
    }
}
