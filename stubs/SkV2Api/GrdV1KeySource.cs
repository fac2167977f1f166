// Stand-in for the "GRD_V1" key source of Pelteno.ContainerManager.KeySources, whose derivation of file
// and attribute keys from a master key is not in the tree. It refuses every master key and yields no keys.
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.KeySources
{
    public class GrdV1KeySource : KeySource
    {
        public override byte[] getFileKey(string path)
        {
            throw new CryptographicException("GRD_V1 keys are not available.");
        }

        public override byte[] getAttributesKey()
        {
            throw new CryptographicException("GRD_V1 keys are not available.");
        }

        public override void setMasterKey(byte[] masterKey)
        {
            throw new CryptographicException("GRD_V1 key derivation is not available.");
        }
    }
}
