/*
 * Exception for an HTTP 401 Unauthorized response, created by RestExceptionConverter. Each shorter
 * constructor forwards to the three-argument one, passing null for the missing message or inner
 * exception.
 */
using System;

namespace Client.REST.Exceptions
{
	public class AuthorizationClientRestException : ClientRestException
	{
		public AuthorizationClientRestException(string serverCode)
			: this(serverCode, null, null)
		{ }

		public AuthorizationClientRestException(string serverCode, string message)
			: this(serverCode, message, null)
		{ }

		public AuthorizationClientRestException(string serverCode, string message, Exception innerException)
			: base(serverCode, message, innerException)
		{ }
	}
}
