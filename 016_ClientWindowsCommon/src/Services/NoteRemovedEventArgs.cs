/*
 * Event data naming the content URI and the ids of the notes removed from it.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class NoteRemovedEventArgs : EventArgs
    {
        public NoteRemovedEventArgs(Uri contentUri, string[] notesIds)
        {
            ContentUri = contentUri;
            NotesIds = notesIds;
        }

        public Uri ContentUri { get; }
        public string[] NotesIds { get; }
    }
}
