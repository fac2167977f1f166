/*
 * Converts an HTTP status and a packed error phrase into the client exception hierarchy.
 * CreatePackedMessageWithError packs an error as "code:message", encodes it as UTF-16 and then
 * Base64. The public CheckSuccess reverses this and passes the parts to the internal overload,
 * which picks the exception type from the status.
 */
using System;
using System.Net;
using System.Text;

namespace Client.REST.Exceptions
{
	public static class RestExceptionConverter
	{
		/// <summary>
		/// Any 2xx status returns true without decoding, so the phrase only has to be non-null. For
		/// any other status it must be valid Base64, or Convert throws.
		/// </summary>
		public static bool CheckSuccess(HttpStatusCode httpStatusCode, string packedErrorPhrase, out ClientRestException exceptionIfError)
		{
			if (packedErrorPhrase == null)
			{ throw new ArgumentNullException("packedErrorPhrase"); }

			exceptionIfError = null;

			if (((int)httpStatusCode) >= 200 && ((int)httpStatusCode) <= 299)
			{
				return true;
			}

			byte[] bytes = Convert.FromBase64String(packedErrorPhrase);
			string errorMessage, errorCode;
			// UnpackMessage's result is not checked, so a phrase with no colon leaves both the
			// code and the message null.
			UnpackMessage(Encoding.Unicode.GetString(bytes, 0, bytes.Length), out errorMessage, out errorCode);

			return CheckSuccess(httpStatusCode, errorMessage, errorCode, out exceptionIfError);
		}

		/// <summary>
		/// Example: ("Not found", "E42") packs to "E42:Not found", and its UTF-16 bytes become the
		/// Base64 result. A null code packs to ":Not found".
		/// </summary>
		public static string CreatePackedMessageWithError(string errorMessage, string errorServerCode)
		{
			var message = PackMessage(errorMessage, errorServerCode);
			return Convert.ToBase64String(Encoding.Unicode.GetBytes(message));
		}

		/// <summary>
		/// NoContent and PartialContent count as success. Each listed error status gets its own
		/// subclass, which carries the server's code and message.
		/// </summary>
		internal static bool CheckSuccess(HttpStatusCode httpStatusCode, string errorServerMessage, string errorServerCode, out ClientRestException exceptionIfError)
		{
			exceptionIfError = null;

			switch (httpStatusCode)
			{
				case HttpStatusCode.NotFound:
					{
						exceptionIfError = new NotFoundClientRestException(errorServerCode, errorServerMessage);
						break;
					}
				case HttpStatusCode.BadRequest:
					{
						exceptionIfError = new InvalidRequestClientRestException(errorServerCode, errorServerMessage);
						break;
					}
				case HttpStatusCode.Unauthorized:
					{
						exceptionIfError = new AuthorizationClientRestException(errorServerCode, errorServerMessage);
						break;
					}
				case HttpStatusCode.Forbidden:
					{
						exceptionIfError = new ForbiddenClientRestException(errorServerCode, errorServerMessage);
						break;
					}
				case HttpStatusCode.ProxyAuthenticationRequired:
					{
						exceptionIfError = new ProxyAuthorizationClientRestException(errorServerCode, errorServerMessage);
						break;
					}
				case HttpStatusCode.NoContent:
				case HttpStatusCode.PartialContent:
					{
						break;
					}
				case HttpStatusCode.PaymentRequired:
				case HttpStatusCode.MethodNotAllowed:
				case HttpStatusCode.NotAcceptable:
				// Any other status, including the three listed above, gives a plain
				// ClientRestException. Its code and message are both the enum name, such as
				// "MethodNotAllowed", and the server's text is dropped.
				default:
					{
						exceptionIfError = new ClientRestException(httpStatusCode.ToString(), httpStatusCode.ToString());
						break;
					}
			}

			return exceptionIfError == null;
		}

		private static string PackMessage(string errorServerMessage, string errorServerCode)
		{
			// Only the code is checked for the delimiter, because unpacking splits at the first
			// colon. The message may contain colons.
			if (errorServerCode != null && errorServerCode.IndexOf(Delimiter, StringComparison.Ordinal) != -1)
			{
				throw new ArgumentException(string.Format("errorMessage must not contain the '{0}'", Delimiter));
			}
			return string.Format("{0}{1}{2}", errorServerCode, Delimiter, errorServerMessage);
		}

		private static bool UnpackMessage(string packedMessage, out string errorServerMessage, out string errorServerCode)
		{
			if (packedMessage == null)
			{ throw new ArgumentNullException("packedMessage"); }

			errorServerMessage = null;
			errorServerCode = null;

			int delimiterIndex = packedMessage.IndexOf(Delimiter, StringComparison.Ordinal);
			if (delimiterIndex < 0)
			{
				return false;
			}

			// Both parts are trimmed and empty ones become null, so " : x" gives a null code and
			// the message "x".
			var serverCodeFromMessage = packedMessage.Substring(0, delimiterIndex).Trim();
			var serverMessage = packedMessage.Substring(delimiterIndex + 1, packedMessage.Length - delimiterIndex - 1).Trim();
			errorServerCode = string.IsNullOrEmpty(serverCodeFromMessage) ? null : serverCodeFromMessage;
			errorServerMessage = string.IsNullOrEmpty(serverMessage) ? null : serverMessage;
			return true;
		}

		private static string Delimiter = ":";
	}
}
