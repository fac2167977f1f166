/*
 * Exception thrown by DataEncodersFactory.getDecoder when the configured encoding name matches no
 * known decoder. It is internal to the assembly and offers the standard exception constructors,
 * including one for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace Pelteno.ContainerManager.DataEncoders.Exceptions
{
    [Serializable]
    class NoSuchDataDecoderException : Exception
    {
        public NoSuchDataDecoderException()
        {
        }

        public NoSuchDataDecoderException(string message) : base(message)
        {
        }

        public NoSuchDataDecoderException(string message, Exception inner) : base(message, inner)
        {
        }

        protected NoSuchDataDecoderException(SerializationInfo info, StreamingContext context)
        {
        }
    }
}
