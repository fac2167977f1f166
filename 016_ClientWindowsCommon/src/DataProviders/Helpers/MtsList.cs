using System;
using System.Collections.Generic;
using System.Linq;

namespace Client.Windows.Common.DataProviders.Helpers
{
    /// <summary>
    /// A list shared between threads: every member takes the same lock, and Select hands back a
    /// copy of the matching items, so callers never enumerate the live list.
    /// </summary>
    public class MtsList<T>
    {
        private readonly List<T> _items = new List<T>();

        public void Add(T item)
        {
            lock (_items)
            {
                _items.Add(item);
            }
        }

        /// <summary>
        /// An item equal (Equals) to a new one is replaced by it; the others are added.
        /// </summary>
        public void AddOrReplaceRange(IEnumerable<T> items)
        {
            lock (_items)
            {
                foreach (var item in items)
                {
                    var index = _items.IndexOf(item);
                    if (index >= 0)
                        _items[index] = item;
                    else
                        _items.Add(item);
                }
            }
        }

        public void RemoveIf(Func<T, bool> predicate)
        {
            lock (_items)
            {
                _items.RemoveAll(i => predicate(i));
            }
        }

        public IEnumerable<T> Select(Func<T, bool> predicate)
        {
            lock (_items)
            {
                return _items.Where(predicate).ToArray();
            }
        }

        public void Clear()
        {
            lock (_items)
            {
                _items.Clear();
            }
        }
    }
}
