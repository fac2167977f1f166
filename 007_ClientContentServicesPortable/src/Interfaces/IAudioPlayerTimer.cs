/*
 * Timer started with an end offset; it raises Completed.
 */
using System;

namespace Client.ContentServices.Portable.Interfaces
{
	public interface IAudioPlayerTimer
	{
		void Start(TimeSpan endAt);

		event EventHandler Completed;
	}
}
