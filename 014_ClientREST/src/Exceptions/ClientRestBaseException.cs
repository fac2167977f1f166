/*
 * An exception type over System.Exception; each constructor just forwards its arguments to the
 * matching base constructor.
 */
using System;

namespace Client.REST.Exceptions
{
    public class ClientRestBaseException : Exception
    {
        public ClientRestBaseException()
        {
        }

        public ClientRestBaseException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Wraps a causing exception, which stays reachable afterwards through InnerException.
        /// </summary>
        public ClientRestBaseException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
