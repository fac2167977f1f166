/*
 * Exception type with an optional message that goes straight to the base Exception constructor.
 */
using System;

namespace Client.Core.Portable.Exceptions
{
    public class InvalidUriRequestException : Exception
    {
        public InvalidUriRequestException()
        {
        }

        public InvalidUriRequestException(string message)
            : base(message)
        {
        }
    }
}
