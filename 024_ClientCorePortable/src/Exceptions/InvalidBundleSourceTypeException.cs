/*
 * Exception type whose optional message is handed unchanged to the base Exception constructor.
 */
using System;

namespace Client.Core.Portable.Exceptions
{
    public class InvalidBundleSourceTypeException : Exception
    {
        public InvalidBundleSourceTypeException()
        {
        }

        public InvalidBundleSourceTypeException(string message) 
            : base(message)
        {
        }
    }
}
