/*
 * Decrypting read stream. It wraps the input in a CryptoDataStream driven by an ECB-mode AESCipher
 * built from the given key, using the caller's read-buffer size.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class AESNiDataDecoder : DataDecoder
    {
        public AESNiDataDecoder(Stream input, byte[] key, int bufferSize)
            : base(input, GetTransform(key), bufferSize)
        {
        }

        private static ICryptoTransform GetTransform(byte[] key)
        {
            // The cipher settings match AESNiDataEncoder except the third argument, which is false
            // here and true there.
            return new AESCipher(key, AESCipher.CryptoMode.CryptoModeEcb, false, true);
        }
    }
}
