/*
 * Base exception for failed REST calls that also carries the server's error code.
 * RestExceptionConverter builds it and its status-specific subclasses.
 */
using System;

namespace Client.REST.Exceptions
{
	public class ClientRestException : ClientRestBaseException
	{
		public ClientRestException(string serverCode, string message)
			: this(serverCode, message, null)
		{ }

		public ClientRestException(string serverCode, string message, Exception innerException)
			: base(message, innerException)
		{
			ServerCode = serverCode;
		}

		/// <summary>
		/// Null when the unpacked phrase had no usable code part.
		/// </summary>
		public string ServerCode { get; private set; }
	}
}
