/*
 * Decrypts the input stream with the framework's managed Rijndael in ECB mode, which removes PKCS7
 * padding, and passes that decryptor and the buffer size to the DataDecoder base.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class AESDataDecoder : DataDecoder
    {
        public AESDataDecoder(Stream input, byte[] key, int bufferSize)
            : base(input, GetTransform(key), bufferSize)
        {
        }

        private static ICryptoTransform GetTransform(byte[] key)
        {
            var decoder = new RijndaelManaged();
            decoder.Mode = CipherMode.ECB;
            decoder.Padding = PaddingMode.PKCS7;
            decoder.Key = key;
            return decoder.CreateDecryptor();
        }
    }
}
