/*
 * A bundle that also opens property streams for itself and per file.
 */
using System.IO;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IAggBundle : IBundle
    {
        Stream ReadFileProperties(string path);

        Stream ReadProperties();
    }
}
