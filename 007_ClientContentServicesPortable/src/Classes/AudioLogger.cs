/*
 * Traces audio messages under the "Audio" tag only when the static Level is at least the message
 * level; calls without a level use 1.
 */
using MvvmCross.Platform;

namespace Client.ContentServices.Portable.Classes
{
	public static class AudioLogger
	{
		public static int Level { get; set; }

		public static void Log(string message, params object[] args)
		{
			Log(1, message, args);
		}

		public static void Log(int level, string message, params object[] args)
		{
			if (Level >= level)
				Mvx.TaggedTrace("Audio", message, args);
		}
	}
}
