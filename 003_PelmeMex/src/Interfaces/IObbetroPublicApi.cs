using DalraRex;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PelmeMex.Interfaces
{
    /// <summary>
    /// Общие методы распространения, для клиента и для витрины,
    /// содержимо видоизменится в зависимости от первого.
    /// </summary>
    public interface IObbetroPublicApi {
        /// <summary>
        /// These operations are shared by client and storefront, as the interface summary says.
        /// GenerateSignature takes the license as raw bytes.
        /// </summary>
        Task<IEnumerable<Bundle>> GetCatalogBundles(string catalogId);
        Task<string> GetTorrentFile(ResourceRef resource);
        Task<string> GetDownloadLink(ResourceRef rid);
        Task<ResourceRef> GenerateSignature(string catalogId, string bundleId, string keyNumber, byte[] license);
        Task SendVenderUsageLog(VendorUsageLog vendor);
    }
}
