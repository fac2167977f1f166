/*
 * Carries the result of an authorization change: whether access is now authorized, plus optional
 * account id, token and user name. The properties can be set only through the constructors.
 */
using System;

namespace Client.DataProviders.Portable.Interfaces
{
    public class AuthChangeEventArgs : EventArgs
    {
        /// <summary>
        /// Leaves AccountId, Token and UserName null, for example when only the authorized flag is
        /// known.
        /// </summary>
        public AuthChangeEventArgs(bool authorized) : this(authorized, null, null, null)
        {
        }

        public AuthChangeEventArgs(bool authorized, string accountId, string token, string userName)
        {
            AccountId = accountId;
            Token = token;
            UserName = userName;
            Authorized = authorized;
        }

        public bool Authorized { get; private set; }
        public string AccountId { get; private set; }
        public string Token { get; private set; }
        public string UserName { get; private set; }

    }
}
