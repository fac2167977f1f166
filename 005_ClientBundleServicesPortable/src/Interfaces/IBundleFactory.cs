/*
 * Builds a bundle object from a parsed bundle request.
 */
using Client.BundleServices.Portable.Classes;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IBundleFactory
    {
        IBundle CreateBundle(BundleRequest request);
    }
}
