/*
 * Client-side distribution operations built on the public ones: listing leases, binding or
 * unbinding a key number to a lease, generating licenses, managing software keys, fetching storage
 * files, activating codes and sending catalog usage.
 */
using DalraRex;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    /// <summary>
    /// Методы, юзаемые только в клиенте,
    /// и требующие @header X-Access-Token
    /// </summary>
    public interface IObbetroClientApi : IObbetroPublicApi {
        Task<IEnumerable<Lease>> GetLeases();

        Task<Lease> Bind(string leaseId, string KeyNumber);
        Task<Lease> Unbind(string leaseId, string keyNumber);

        /// <summary>
        /// Returns a resource reference rather than the license content itself.
        /// </summary>
        Task<ResourceRef> GenerateLicense(string leaseId, string KeyNumber);
        Task<IEnumerable<Bundle>> GetBundles();

        Task<IEnumerable<SoftwareKey>> GetKeys();
        Task<SoftwareKey> GetKey(string keyId);
        Task<SoftwareKey> CreateKey(string deviceId, string deviceName);

        Task<StorageFile> GetStorageFile(ResourceRef resource);
        Task<PackageCode> ActivateCode(string code);
		Task SendCatalogUsageBatch(IEnumerable<CatalogUsageLog> usageLogs);

        Task<string> GetSignedUserInfo();
    }
}
