/*
 * Holds a settable reference to whichever audio player is current.
 */
using Client.ContentServices.Portable.Interfaces;

namespace Client.ContentServices.Portable.Classes
{
	public class CurrentAudioPlayer : ICurrentAudioPlayer
	{
		public IAudioPlayer Current { get; set; }
	}
}
