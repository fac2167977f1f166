using System;

namespace Client.DataProviders.Portable.Exceptions
{
    /// <summary>
    /// Thrown by SessionKeeper when signing in again fails; the cause is the inner exception.
    /// </summary>
    public class SessionRefreshException : Exception
    {
        public SessionRefreshException(Exception innerException)
            : base(innerException.Message, innerException)
        {
        }
    }
}
