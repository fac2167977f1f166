// TEMPORARY, to be deleted when branch `containers` (001/005, SkV2Api stand-in) is merged: the
// container types that 017 calls, declared only so 017 compiles meanwhile. They do nothing real.
namespace Pelteno.ContainerManager.V2
{
    internal static class SkV2Api
    {
        public static byte[] GetDeviceInfoBytes() { throw new System.NotSupportedException("pending containers"); }
    }
}

namespace Pelteno.Commons.Utils
{
    internal interface IFileTypeDeterminator { }

    internal class MagicNumberFileTypeDeterminator : IFileTypeDeterminator
    {
        public MagicNumberFileTypeDeterminator(System.Collections.Generic.Dictionary<string, byte[]> map) { }
    }
}

namespace Client.BundleServices.Classes
{
    internal class AggBundle : System.IDisposable
    {
        public AggBundle(string path) { throw new System.NotSupportedException("pending containers"); }
        public System.IO.Stream ReadProperties() { throw new System.NotSupportedException(); }
        public System.Collections.Generic.IEnumerable<string> GetFiles() { throw new System.NotSupportedException(); }
        public System.IO.Stream ReadFileProperties(string path) { throw new System.NotSupportedException(); }
        public System.IO.Stream ReadFile(string path) { throw new System.NotSupportedException(); }
        public void Dispose() { }
    }
}
