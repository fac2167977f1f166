/*
 * Event data pairing a content URI with the descriptions of notes added to it, stored as given.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class NoteAddedEventArgs : EventArgs
    {
        public NoteAddedEventArgs(Uri contentUri, NoteDescription[] notes)
        {
            ContentUri = contentUri;
            Notes = notes;
        }

        public Uri ContentUri { get; }
        public NoteDescription[] Notes { get; }
    }
}
