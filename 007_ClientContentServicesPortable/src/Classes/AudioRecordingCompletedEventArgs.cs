/*
 * Event data for a finished recording: the recorded bytes or an error message.
 */
using System;

namespace Client.ContentServices.Portable.Classes
{
	public class AudioRecordingCompletedEventArgs : EventArgs
	{
		public string Error { get; set; }

		public byte[] Data { get; set; }
	}
}
