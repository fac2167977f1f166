using System;

namespace Client.Core.Portable.Helpers
{
    /// <summary>
    /// Argument checks that throw the named exception.
    /// </summary>
    public static class Contract
    {
        public static void Requires<TException>(bool condition) where TException : Exception, new()
        {
            if (!condition)
                throw new TException();
        }
    }
}
