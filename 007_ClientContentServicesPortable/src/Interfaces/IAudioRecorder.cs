/*
 * Records audio between StartRecord and StopRecord, delivering the bytes or an error through
 * Completed.
 */
using System;
using Client.ContentServices.Portable.Classes;

namespace Client.ContentServices.Portable.Interfaces
{
public interface IAudioRecorder
	{
		void StartRecord();

		event EventHandler<AudioRecordingCompletedEventArgs> Completed;

		bool IsRecording { get; }

		void StopRecord();
	}
}
