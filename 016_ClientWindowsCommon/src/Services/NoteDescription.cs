/*
 * Describes a note as a message description with a text body, plus the note's options given at
 * creation.
 */
using DalraRex;
using System;

namespace Client.Windows.Common.Services
{
    public class NoteDescription : MessageDescription
    {
        public NoteDescription(string noteId, string body, DateTime creationDate, IMessageOptions noteOption)
            : base(noteId, body, creationDate)
        {
            NoteOption = noteOption;
        }
        public IMessageOptions NoteOption { get; }
    }
}
