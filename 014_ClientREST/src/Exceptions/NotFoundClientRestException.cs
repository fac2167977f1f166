/*
 * Exception for an HTTP 404 Not Found response, created by RestExceptionConverter. Shorter
 * constructors chain to the three-argument one with null message or inner exception.
 */
using System;

namespace Client.REST.Exceptions
{
	public class NotFoundClientRestException : ClientRestException
	{
		public NotFoundClientRestException(string serverCode)
			: this(serverCode, null, null)
		{ }

		public NotFoundClientRestException(string serverCode, string message)
			: this(serverCode, message, null)
		{ }

		public NotFoundClientRestException(string serverCode, string message, Exception innerException)
			: base(serverCode, message, innerException)
		{ }
	}
}
