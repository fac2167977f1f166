/*
 * Base for write-side encoders. It is a CryptoDataStream fixed to Write mode with a 1048576-byte
 * (1 MiB) buffer.
 */
using System.IO;
using System.Security.Cryptography;

namespace Pelteno.ContainerManager.DataEncoders
{
    public abstract class DataEncoder : CryptoDataStream
    {
        protected DataEncoder(Stream output, ICryptoTransform transform)
            : base(output, transform, CryptoStreamMode.Write, 1048576)
        {
        }
    }
}
