/*
 * States an audio player or player manager reports through State.
 */
namespace Client.ContentServices.Portable.Enums
{
	public enum AudioPlayerState
	{
		None,
		Loading,
		Loaded,
		Playing,
		Paused,
		Stopped
	}
}
