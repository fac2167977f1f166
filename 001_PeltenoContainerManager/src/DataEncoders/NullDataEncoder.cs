/*
 * Write stream that passes data through unchanged by way of NullCipher, buffered by DataEncoder.
 * The key is ignored.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    class NullDataEncoder : DataEncoder
    {
        public NullDataEncoder(Stream output, byte[] key)
            : base(output, GetTransform(key))
        {

        }


        private static ICryptoTransform GetTransform(byte[] key)
        {
            return new NullCipher();
        }
    }
}
