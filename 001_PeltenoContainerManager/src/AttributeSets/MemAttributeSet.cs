/*
 * In-memory attribute set backed by a dictionary; setting null removes a name, and int or short
 * values are widened to long on the way in.
 */
using System.Collections.Generic;

namespace Pelteno.ContainerManager.AttributeSets
{
    public class MemAttributeSet : AttributeSet
    {
        private readonly Dictionary<string, object> _attributes = new Dictionary<string, object>();

        public override object getAttribute(string name)
        {
            object value;
            return _attributes.TryGetValue(name, out value) ? value : null;
        }

        public override void setAttribute(string name, object value)
        {
            if (value is int || value is short)
                value = System.Convert.ToInt64(value);
            if (value == null)
                _attributes.Remove(name);
            else
                _attributes[name] = value;
        }

        public override IEnumerable<string> getAttributeNames()
        {
            // Returns a copy of the keys, so a caller may set or remove attributes while
            // iterating.
            return new List<string>(_attributes.Keys);
        }
    }
}
