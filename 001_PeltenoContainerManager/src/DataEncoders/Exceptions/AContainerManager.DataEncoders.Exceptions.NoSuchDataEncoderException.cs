/*
 * Exception thrown by DataEncodersFactory.getEncoder when the configured encoding name matches no
 * known encoder. It is internal to the assembly and offers the standard exception constructors,
 * including one for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Pelteno.ContainerManager.DataEncoders.Exceptions
{
    [Serializable]
    class NoSuchDataEncoderException : Exception
    {
        public NoSuchDataEncoderException()
        {
        }

        public NoSuchDataEncoderException(string message) : base(message)
        {
        }

        public NoSuchDataEncoderException(string message, Exception inner) : base(message, inner)
        {
        }

        protected NoSuchDataEncoderException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
