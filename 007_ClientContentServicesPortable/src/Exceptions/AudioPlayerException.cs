/*
 * Exception for audio player failures, carrying the AudioPlayerError error code.
 */
using Client.Core.Portable.Exceptions;
using Portable.Localization;

namespace Client.ContentServices.Portable.Exceptions
{
	public class AudioPlayerException : BaseException
	{
		public AudioPlayerException()
			: base(ErrorCodes.AudioPlayerError)
		{
		}
	}
}
