/*
 * Exception for audio recorder failures, carrying the AudioRecorderError error code.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
	public class AudioRecorderException : BaseException
	{
		public AudioRecorderException()
			: base(ErrorCodes.AudioRecorderError)
		{
		}
	}
}
