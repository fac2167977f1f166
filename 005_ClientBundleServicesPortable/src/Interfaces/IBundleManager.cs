/*
 * Tracks loaded bundles by URI: checks one, loads from a request asynchronously, removes one with
 * a withKeySource flag, or clears all.
 */
using System.Threading.Tasks;
using Client.BundleServices.Portable.Classes;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IBundleManager
    {
        bool IsBundleLoaded(string uri);
        
        Task<IBundle> LoadBundleAsync(BundleRequest request);

        void RemoveBundle(string uri, bool withKeySource);

        void Clear();
    }
}
