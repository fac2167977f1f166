using System;

namespace Client.Core.Portable.Helpers
{
    /// <summary>
    /// New unique ids (e.g. a statistics batch id).
    /// </summary>
    public static class IdHelper
    {
        public static string Generate()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
