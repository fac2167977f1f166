/*
 * Maps an encoding name to encoder and decoder streams over a given key and stream. Each
 * getInstance call makes a new factory that holds only the name. The name is upper-cased and
 * matched on every request, so "aes" and "AES" select the same encoding.
 */
using System.IO;
using Pelteno.ContainerManager.DataEncoders.Exceptions;

namespace Pelteno.ContainerManager.DataEncoders
{
    public class DataEncodersFactory
    {
        private string _type;

        public static DataEncodersFactory getInstance(string type)
        {
            return new DataEncodersFactory(type);
        }


        private DataEncodersFactory(string type)
        {
            _type = type;
        }


        public DataEncoder getEncoder(byte[] key, Stream output)
        {
            // Encoders exist only for AES and NULL. Any other name, including AES-NOPAD, throws
            // NoSuchDataEncoderException.
            _type = _type.ToUpper();
            switch (_type)
            {
                case "AES":
                    return new AESNiDataEncoder(output, key);
                case "NULL":
                    return new NullDataEncoder(output, key);
                default:
                    throw new NoSuchDataEncoderException();
            }
        }


        /// <summary>
        /// Decoders also accept AES-NOPAD, and the read buffer defaults to 65536 bytes.
        /// </summary>
        public DataDecoder getDecoder(byte[] key, Stream input, int bufferSize = 65536)
        {
            _type = _type.ToUpper();
            switch (_type)
            {
                case "AES":
                    return new AESNiDataDecoder(input, key, bufferSize);
                case "AES-NOPAD":
                    return new AESNiNoPadDataDecoder(input, key, bufferSize);
                case "NULL":
                    return new NullDataDecoder(input, key, bufferSize);
                default:
                    throw new NoSuchDataDecoderException();
            }
        }
    }
}
