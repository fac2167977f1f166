/*
 * Event data carrying the user name of the account that has just logged in.
 */
using System;

namespace Client.Wpf.Services
{
    public class AuthLoginEventArgs : EventArgs
    {
        public AuthLoginEventArgs(string userName)
        {
            UserName = userName;
        }

        public string UserName
        {
            get; private set;
        }
    }
}
