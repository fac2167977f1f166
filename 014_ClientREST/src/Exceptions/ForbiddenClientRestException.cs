/*
 * Exception for an HTTP 403 Forbidden response, created by RestExceptionConverter. Shorter
 * constructors chain to the three-argument one with null message or inner exception.
 */
using System;

namespace Client.REST.Exceptions
{
	public class ForbiddenClientRestException : ClientRestException
	{
		public ForbiddenClientRestException(string serverCode)
			: this(serverCode, null, null)
		{ }

		public ForbiddenClientRestException(string serverCode, string message)
			: this(serverCode, message, null)
		{ }

		public ForbiddenClientRestException(string serverCode, string message, Exception innerException)
			: base(serverCode, message, innerException)
		{ }
	}
}
