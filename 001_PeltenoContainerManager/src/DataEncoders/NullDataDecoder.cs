/*
 * Read stream that passes data through unchanged by way of NullCipher. The key is ignored.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    class NullDataDecoder : DataDecoder
    {
        public NullDataDecoder(Stream input, byte[] key, int bufferSize)
            : base(input, GetTransform(key), bufferSize)
        {
        }

        private static ICryptoTransform GetTransform(byte[] key)
        {
            return new NullCipher();
        }
    }
}
