/*
 * Wraps an owner id; a reserved id marks Any, and strings convert implicitly.
 */
using System;

namespace ContentService.Portable.Interfaces
{
    public class EntityOwner
    {
        private const string AnyOwnerId = "{B231FBF5-AEEB-4900-AC3B-ED33FFEB6FA6}";

        public static EntityOwner Any = new EntityOwner(){Id = AnyOwnerId};

        public static implicit operator EntityOwner(string id)
        {
            return new EntityOwner() { Id = id };
        }

        public string Id { get; set;}

        /// <summary>
        /// True for any owner whose Id equals the reserved value, not just the Any instance.
        /// </summary>
        public bool IsAny { get { return string.Equals(Id, AnyOwnerId); } }
    }
}
