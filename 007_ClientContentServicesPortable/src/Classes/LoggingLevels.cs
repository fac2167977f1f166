namespace Client.ContentServices.Portable.Classes
{
	/// <summary>
	/// Levels for AudioLogger.Log(int, ...); plain Log(message) writes at level 1.
	/// </summary>
	public static class LoggingLevels
	{
		public const int Debug = 2;
	}
}
