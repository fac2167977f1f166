/*
 * Keeps named attribute values in a string-keyed map where null means absent: reading an unknown
 * name returns null and assigning null removes the entry. The indexer and Clear lock on a static
 * object, so every instance shares one lock.
 */
using System.Collections.Generic;
using System.Linq;
using Client.BundleServices.Portable.Enums;
using Client.BundleServices.Portable.Interfaces;

namespace Client.BundleServices.Portable.Classes.Attributes
{
    public class AttributeDictionary : IAttributeDictionary
    {
        private static readonly object Lock = new object();
        private readonly Dictionary<string, object> _attributes;

        public AttributeDictionary()
        {
            _attributes = new Dictionary<string, object>();
        }

        public object this[string name]
        {
            get
            {
                lock (Lock)
                {
                    return _attributes.ContainsKey(name) ? _attributes[name] : null;
                }
            }
            set
            {
                lock (Lock)
                {
                    // Removing a name that is not present does nothing, so assigning null to an
                    // unknown name leaves the map unchanged.
                    if (value == null)
                    {
                        _attributes.Remove(name);
                        return;
                    }

                    if (_attributes.ContainsKey(name))
                    {
                        _attributes[name] = value;
                    }
                    else
                    {
                        _attributes.Add(name, value);
                    }
                }
            }
        }

        public List<string> GetNames()
        {
            // ToList copies the keys, so the returned list does not follow later additions or
            // removals.
            return _attributes.Keys.ToList();
        }

        public void Clear()
        {
            lock (Lock)
            {
                _attributes.Clear();
            }
        }
    }
}
