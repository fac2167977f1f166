/*
 * Base description shared by notes and bookmarks: an id, a body that bookmarks leave null, and a
 * creation date, all fixed at construction.
 */
using System;

namespace Client.Windows.Common.Services
{
    public class MessageDescription
    {
        public MessageDescription(string id, string body, DateTime creationDate)
        {
            Id = id;
            Body = body;
            CreationDate = creationDate;
        }
        public string Body { get; }
        public DateTime CreationDate { get; } 
        public string Id { get; }
    }
}
