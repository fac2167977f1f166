/*
 * Packs a content service exception's message and additional error code into one server message
 * string through the REST exception converter.
 */
using Client.REST.Exceptions;

namespace ContentService.Exceptions
{
	public static class ContentServiceExceptionExtension
	{
		public static string CreatePackedServerMessage(this ContentServiceException exception)
		{
			return RestExceptionConverter.CreatePackedMessageWithError (exception.Message, exception.AdditionalErrorCode);
		}
	}
}
