/*
 * Tells whether a catalog lists "windows" among its supported platforms, comparing
 * case-insensitively under the current culture.
 */
using System.Linq;
using DalraRex;

namespace Client.Wpf.Model
{
    internal static class CatalogExtension
    {
        public static bool IsWindowsPlatformSupported(this Catalog catalog)
        {
            return catalog.PlatformSupport.Any(p => string.Compare(p, "windows", System.StringComparison.CurrentCultureIgnoreCase) == 0);
        }
    }
}
