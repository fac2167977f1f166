/*
 * Mirrors the auth manager service's login state as UserName and IsAuthorized properties. The
 * constructor copies the service's current values and subscribes to its LoggedIn and LoggedOut
 * events. Each event rewrites both properties, and each write raises PropertyChanged. Dispose
 * removes both subscriptions.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Client.Wpf.Services;

namespace Client.Wpf.Helpers
{
    internal class AuthViewHelper : IAuthViewHelper
    {
        private readonly IAuthManagerService _authManagerService;
        private string _userName;
        private bool _isAuthorized;

        public AuthViewHelper(IAuthManagerService authManagerService)
        {
            _authManagerService = authManagerService;
            // Both handlers stay attached until Dispose, so the service keeps a reference to this
            // helper through them.
            authManagerService.LoggedIn += authManagerService_LoggedInEvent;
            authManagerService.LoggedOut += authManagerService_LoggedEvent;
            // The initial values are copied only after subscribing. These writes go through the
            // setters, but no PropertyChanged listener can be attached yet while the constructor
            // runs.
            UserName = _authManagerService.UserName;
            IsAuthorized = _authManagerService.IsAuthorized;
        }

        private void authManagerService_LoggedInEvent(object sender, AuthLoginEventArgs e)
        {
            UserName = e.UserName;
            IsAuthorized = true;
        }

        /// <summary>
        /// Logout sets the name to null and clears authorization, the reverse of the login handler.
        /// </summary>
        private void authManagerService_LoggedEvent(object sender, EventArgs e)
        {
            UserName = null;
            IsAuthorized = false;
        }

        public bool IsAuthorized
        {
            get => _isAuthorized;
            // Raises PropertyChanged on every assignment, even when the value is unchanged.
            private set
            {
                _isAuthorized = value;
                OnPropertyChanged();
            }
        }

        public string UserName
        {
            get => _userName;
            private set
            {
                _userName = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public void Dispose()
        {
            _authManagerService.LoggedIn -= authManagerService_LoggedInEvent;
            _authManagerService.LoggedOut -= authManagerService_LoggedEvent;
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's property name, for example "UserName"
        /// when called from that setter.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
