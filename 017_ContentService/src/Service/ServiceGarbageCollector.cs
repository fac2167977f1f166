/*
 * Keeps a process-wide list of cleanup participants and, on Run, calls GarbageCleanup on each in
 * registration order.
 */
using ContentService.Interfaces;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace ContentService.Service
{
    public static class ServiceGarbageCollector
    {
        private static readonly IList<IGarbageable> _items = new List<IGarbageable>();

        public static void Register(IGarbageable item)
        {
            _items.Add(item);
        }

        public static async Task Run()
        {
            // ToList copies the list first, so a Register made from a cleanup callback does not
            // disturb enumeration. The work runs synchronously, and the first cleanup that throws
            // stops the ones after it.
            _items.ToList().ForEach(g => g.GarbageCleanup());
        }
    }
}
