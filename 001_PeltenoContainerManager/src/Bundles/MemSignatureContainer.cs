/*
 * Keeps a signature in memory. writeSignature stores a private copy of its input, and
 * readSignature returns that stored array, or null before any write.
 */
using ContainerManager.Commons;

namespace Pelteno.ContainerManager.Bundles
{
    public class MemSignatureContainer : Signable
    {
        private byte[] _data;

        public  void writeSignature(byte[] signature)
        {
            _data = new byte[signature.Length];
            System.Array.Copy(signature, _data, signature.Length);
        }

        public byte[] readSignature()
        {
            return _data;
        }
    }
}
