/*
 * Exposes a settable reference to the currently active audio player.
 */
namespace Client.ContentServices.Portable.Interfaces
{
	public interface ICurrentAudioPlayer
	{
		IAudioPlayer Current { get; set; }
	}
}
