/*
 * Exception for an HTTP 400 Bad Request response, created by RestExceptionConverter. Shorter
 * constructors chain to the three-argument one, passing null for the omitted arguments.
 */
using System;

namespace Client.REST.Exceptions
{
	public class InvalidRequestClientRestException : ClientRestException
	{
		public InvalidRequestClientRestException(string serverCode)
			: this(serverCode, null, null)
		{ }

		public InvalidRequestClientRestException(string serverCode, string message)
			: this(serverCode, message, null)
		{ }

		public InvalidRequestClientRestException(string serverCode, string message, Exception innerException)
			: base(serverCode, message, innerException)
		{ }
	}
}
