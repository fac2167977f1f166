/*
 * Encrypting write stream. Output passes through an ECB-mode AESCipher built from the key and is
 * buffered in 1 MiB chunks by DataEncoder, and the final block is produced only when the stream is
 * closed.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class AESNiDataEncoder : DataEncoder
    {
        public AESNiDataEncoder(Stream output, byte[] key)
            : base(output, GetTransform(key))
        {

        }

        private static ICryptoTransform GetTransform(byte[] key)
        {
            return new AESCipher(key, AESCipher.CryptoMode.CryptoModeEcb, true, true);
        }
    }
}
