/*
 * Decrypts the input stream through the native AESCipher in ECB mode with padding turned off, so
 * the final block is neither checked nor stripped; the DataDecoder base receives this transform
 * and the buffer size.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class AESNiNoPadDataDecoder : DataDecoder
    {
        public AESNiNoPadDataDecoder(Stream input, byte[] key, int bufferSize)
            : base(input, GetTransform(key), bufferSize)
        {
        }

        private static ICryptoTransform GetTransform(byte[] key)
        {
            var decoder = new AESCipher(key, AESCipher.CryptoMode.CryptoModeEcb, false, false);
            return decoder;
        }
    }
}
