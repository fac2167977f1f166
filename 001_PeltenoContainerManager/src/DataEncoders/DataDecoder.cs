/*
 * Base for read-side decoders. It is a CryptoDataStream fixed to Read mode, with the caller
 * choosing the buffer size.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public abstract class DataDecoder : CryptoDataStream
    {
        public DataDecoder(Stream input, ICryptoTransform transform, int bufferSize)
            : base(input, transform, CryptoStreamMode.Read, bufferSize)
        {
        }
    }
}
