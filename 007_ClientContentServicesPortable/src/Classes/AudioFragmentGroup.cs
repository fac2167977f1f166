/*
 * A collection of audio fragments with its own URI; Fragments is a separate list, not the
 * collection's items.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Client.ContentServices.Portable.Classes
{
	public class AudioFragmentGroup : Collection<AudioFragment>
	{
		public string Uri { get; set; }

		public IList<AudioFragment> Fragments { get; set; }
	}
}
