/*
 * Throttles actions per id: Disallow returns true while the id's last allowed call is less than
 * limit ago, and false otherwise. One shared instance keeps each id's last allowed time in a
 * dictionary, and a one-slot semaphore lets only one caller use it at a time.
 */
using System;

namespace ContentService.WebApplication.Events
{
    internal class FloodGuard
    {
        public static bool Disallow(string id, TimeSpan limit)
        {
            return Impl.Disallow(id, limit);
        }

        private static readonly FloodGuardImpl Impl = new FloodGuardImpl();

        private class FloodGuardImpl
        {
            public bool Disallow(string id, TimeSpan limit)
            {
                _guard.Wait();
                try
                {
                    var now = DateTime.Now;
                    if (_entries.ContainsKey(id))
                    {
                        var last = _entries[id];
                        // Only allowed calls refresh the stored time, so rejected calls do not
                        // push the wait further out. With a 5s limit and a call allowed at 0s, a
                        // call at 3s is rejected and a call at 5s is allowed, because 5s is not
                        // less than 5s.
                        var result = now.Subtract(last) < limit;
                        if (!result)
                        {
                            _entries[id] = now;
                        }
                        return result;
                    }
                    // The first call for an unseen id is allowed and records the current time.
                    _entries[id] = now;
                    return false;
                }
                finally
                {
                    _guard.Release();
                }
            }

            private readonly System.Threading.SemaphoreSlim _guard = new System.Threading.SemaphoreSlim(1);
            private readonly System.Collections.Generic.Dictionary<string, DateTime> _entries = new System.Collections.Generic.Dictionary<string, DateTime>();
        }
    }
}
