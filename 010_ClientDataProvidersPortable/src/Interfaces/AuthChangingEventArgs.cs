/*
 * Carries an authorization change that is about to happen: whether authorizing is under way, plus
 * optional account id, token and user name, fixed at construction.
 */
using System;

namespace Client.DataProviders.Portable.Interfaces
{
    public class AuthChangingEventArgs : EventArgs
    {
        /// <summary>
        /// Sets AccountId, Token and UserName to null and keeps only the authorizing flag.
        /// </summary>
        public AuthChangingEventArgs(bool authorizing) : this(authorizing, null, null, null)
        {
        }

        public AuthChangingEventArgs(bool authorizing, string accountId, string token, string userName)
        {
            AccountId = accountId;
            Token = token;
            UserName = userName;
            Authorizing = authorizing;
        }

        public bool Authorizing { get; private set; }
        public string AccountId { get; private set; }
        public string Token { get; private set; }
        public string UserName { get; private set; }

    }
}
