/*
 * Encrypts into the output stream with managed Rijndael in ECB mode, adding PKCS7 padding, and
 * passes the encryptor to the DataEncoder base; an invalid key size throws when Key is set.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class AESDataEncoder : DataEncoder
    {
        public AESDataEncoder(Stream output, byte[] key)
            : base(output, GetTransform(key))
        {
        }

        private static ICryptoTransform GetTransform(byte[] key)
        {
            var encoder = new RijndaelManaged();
            encoder.Mode = CipherMode.ECB;
            encoder.Padding = PaddingMode.PKCS7;
            encoder.Key = key;
            return encoder.CreateEncryptor();
        }
    }
}
