/*
 * Identifies a local bundle's format from its stream.
 */
using System.IO;
using Client.BundleServices.Portable.Enums;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface ILocalBundleTypeResolver
    {
        LocalBundleType Resolve(Stream stream);
    }
}
