/*
 * Parameterless exception type with only the base Exception's default message.
 */
using System;

namespace Client.Core.Portable.Exceptions
{
    public class AccessDeniedException : Exception
    {
        public AccessDeniedException()
        {
        }
    }
}
