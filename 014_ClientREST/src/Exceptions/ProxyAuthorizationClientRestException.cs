/*
 * Exception for an HTTP 407 Proxy Authentication Required response, created by
 * RestExceptionConverter. Shorter constructors chain to the three-argument one, passing null for
 * the omitted arguments.
 */
using System;

namespace Client.REST.Exceptions
{
	public class ProxyAuthorizationClientRestException : ClientRestException
	{
		public ProxyAuthorizationClientRestException(string serverCode)
			: this(serverCode, null, null)
		{ }

		public ProxyAuthorizationClientRestException(string serverCode, string message)
			: this(serverCode, message, null)
		{ }

		public ProxyAuthorizationClientRestException(string serverCode, string message, Exception innerException)
			: base(serverCode, message, innerException)
		{ }
	}
}
