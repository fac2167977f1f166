/*
 * Disposable bundle that lists its files and opens a stream per path.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Client.BundleServices.Portable.Interfaces
{
    public interface IBundle : IDisposable
    {
        Stream ReadFile(string path);

        IEnumerable<string> GetFiles();
    }
}
