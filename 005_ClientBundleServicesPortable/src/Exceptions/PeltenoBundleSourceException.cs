/*
 * An exception type that takes a code string, with or without an inner exception, and forwards
 * both to BaseException.
 */
using System;
using Client.Core.Portable.Exceptions;

namespace Client.BundleServices.Portable.Exceptions
{
    public class PeltenoBundleSourceException: BaseException
    {
        /// <summary>
        /// Both arguments go unchanged to BaseException's matching constructor.
        /// </summary>
        public PeltenoBundleSourceException(string code, Exception innerException) : base(code, innerException)
        {
        }

        public PeltenoBundleSourceException(string code) : base(code)
        {
        }
    }
}
