/*
 * Contract that decides whether a status and a packed error phrase mean success, and otherwise
 * yields the exception.
 */
using System.Net;
using Client.REST.Exceptions;

namespace Client.REST.Interfaces
{
	public interface IInternalHttpResponseValidator
	{
		bool CheckSuccess(HttpStatusCode statusCode, string packedResponseServicePhrase, out ClientRestException exception);
	}
}
