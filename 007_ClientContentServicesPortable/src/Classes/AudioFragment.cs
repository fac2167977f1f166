/*
 * Audio clip reference: a URI with optional start and end times; Empty is one shared blank
 * instance.
 */
using System;

namespace Client.ContentServices.Portable.Classes
{
	public class AudioFragment
	{
		public string Uri { get; set; }


		public TimeSpan? StartAt { get; set; }

		public TimeSpan? EndAt { get; set; }


		public static readonly AudioFragment Empty = new AudioFragment();
	}
}
