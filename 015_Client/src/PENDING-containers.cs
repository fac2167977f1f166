// TEMPORARY, to be deleted when branch `containers` (024_ClientCorePortable) is merged: the two
// Client.Core.Portable.Helpers members that 015 calls, declared only so 015 compiles meanwhile.
// They do nothing real.
namespace Client.Core.Portable.Helpers
{
    internal static class UriHelper
    {
        public static bool IsServiceBundleFileUri(string uri) { throw new System.NotSupportedException("pending 024"); }
    }

    internal static class IdHelper
    {
        public static string Generate() { throw new System.NotSupportedException("pending 024"); }
    }
}
