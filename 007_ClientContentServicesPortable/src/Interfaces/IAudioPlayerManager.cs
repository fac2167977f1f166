/*
 * Playback control that positions by AudioFragment or to the beginning rather than by time,
 * reporting State and Completed like IAudioPlayer.
 */
using System;
using System.Threading.Tasks;
using Client.ContentServices.Portable.Classes;
using Client.ContentServices.Portable.Enums;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IAudioPlayerManager
	{
		void Play();

		void Pause();

		void Stop();

		Task LoadUriAsync(string uri);

		void MoveToFragment(AudioFragment fragment);

		void MoveToBegin();

		void Reset();

		AudioPlayerState State { get; }

		event EventHandler Completed;
	}
}
