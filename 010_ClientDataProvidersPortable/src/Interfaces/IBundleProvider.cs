/*
 * Declares bundle queries scoped by catalog id. It can list bundles, fetch one or the latest, and
 * read raw info and per-key signature bytes. It also looks up, in batches, available bundles
 * across catalogs and signatures across bundle ids.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using DalraRex;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IBundleProvider
    {
        Task<IEnumerable<Bundle>> Get(string catalogId);

        Task<Bundle> Get(string catalogId, string bundleId);

        Task<byte[]> GetInfo(string catalogId, string bundleId);

        Task<byte[]> GetSignature(string catalogId, string bundleId, string keyNumber);

        Task<Bundle> GetLatest(string catalogId);

        Task<Bundle[]> GetAvailableBundles(string[] catalogs);

        Task<SignatureInfo[]> GetAvailableSignatures(string[] bundlesIds);
    }
}
