/*
 * Abstracts one audio player that loads a URI asynchronously and exposes playback control,
 * seeking, current time, State and a Completed event.
 */
using System;
using System.Threading.Tasks;
using Client.ContentServices.Portable.Enums;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IAudioPlayer
	{
		Task LoadUriAsync(string uri);

		void Seek(TimeSpan startAt);

		TimeSpan GetCurrentTime();

		void Play();

		void Pause();

		void Stop();

		void Reset();

		AudioPlayerState State { get; }

		event EventHandler Completed;
	}
}
