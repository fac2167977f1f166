/*
 * Follows the sign-in state of the content client's authorization provider and keeps saved
 * settings, the HTTP data provider's site session and a browser cookie in step with it. The
 * constructor snapshots the provider's current state and subscribes to its state-change event.
 * From then on the handler is the one place that updates the cached name, account, token and flag,
 * saves or clears settings, starts or stops the event monitor, and raises LoggedIn or LoggedOut.
 * RestoreSessionAsync and Logout drive the provider, and Dispose unsubscribes.
 */
using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Client.DataProviders.Portable.Interfaces;
using Client.REST.Exceptions;
using Client.Wpf.Properties;
using Client.Windows.Common.Services;
using Portable.Core.Models;
using Portable.Logger;

namespace Client.Wpf.Services
{
    internal class AuthManagerService : IAuthManagerService, IDisposable
    {
        private static readonly Uri CookieUri = new Uri("http://portal.library.example");
        private readonly IContentClientService _contentClientService;
        private readonly IDataProviderService _dataProviderService;
        private readonly IWebBrowserManagerService _webBrowserManagerService;
        private bool _isAuthorized;
        private string _userName;
        private string _accountId;
        private string _token;

        #region Implementation of IDisposable

        public void Dispose()
        {
            _contentClientService.AuthorizationProvider.OnStateChanged -= AuthorizationProvider_OnStateChanged;
        }

        #endregion Implementation of IDisposable

        public AuthManagerService(IContentClientService contentClientService, IDataProviderService dataProviderService, IWebBrowserManagerService webBrowserManagerService)
        {
            _contentClientService = contentClientService;
            _dataProviderService = dataProviderService;
            _webBrowserManagerService = webBrowserManagerService;

            var auth = _contentClientService.AuthorizationProvider;
            // Token is not read here, so it stays null until the first state change arrives.
            _isAuthorized = auth.IsAuthorized;
            var profile = auth.Profile;
            if (profile != null) {
              _userName = profile.UserName;
              _accountId = profile.AccountId;
            }

            auth.OnStateChanged += AuthorizationProvider_OnStateChanged;
        }
        
        public string UserName
        {
            get
            {
              return _userName;
            }
            // The setter only replaces the cached name. It saves nothing and raises no event, and
            // the next state change overwrites it.
            set
            {
                if (Equals(_userName, value))
                {
                    return;
                }

                _userName = value;
            }
        }

        public string AccountId
        {
            get
            {
              return _accountId;
            }
        }

        public bool IsAuthorized
        {
            get
            {
              return _isAuthorized;
            }
        }

        public bool HaveStoredSessionToken
        {
            get { return !string.IsNullOrEmpty(Settings.Default.AuthToken); }
        }

        public string Token
        {
            get { return _token; }
        }

        public event EventHandler<AuthLoginEventArgs> LoggedIn;

        public event EventHandler LoggedOut;

        public async Task RestoreSessionAsync()
        {
            var authToken = Settings.Default.AuthToken;
            if (!string.IsNullOrEmpty(authToken))
            {
                try
                {
                    // A successful Authorize raises OnStateChanged, whose handler saves settings
                    // with SiteSession set to null, so the session is read before that save.
                    var siteSession = Settings.Default.SiteSession;
                    await _contentClientService.AuthorizationProvider.Authorize(authToken);

                  // The site session is reapplied only when one was stored. It is copied into the
                  // data provider and set as a global cookie that expires ten years from now.
                  if(siteSession!=null)
                  {
                    _dataProviderService.HttpDataProvider.PeltenoSiteSession = siteSession;
                    _webBrowserManagerService.SetGlobalCookies(CookieUri, "library.example", "PHPSESSID", _dataProviderService.HttpDataProvider.PeltenoSiteSession, DateTime.Now.AddYears(10));
                  }
                }
                catch (ClientRestBaseException ex)
                {
                    // Failures are logged and swallowed, so callers get a completed task and can
                    // check IsAuthorized instead.
                    Log.Error("Restore session fail {0}", ex.Message);
                }
                catch (Exception ex)
                {
                    Log.Error("Restore session exception {0}", ex.Message);
                }
            }
        }

        public void StoreSession()
        {
        }

        public void Logout()
        {
            _contentClientService.AuthorizationProvider.Logout();
            // Besides the provider logout, the data provider's site session, the browser cookie
            // and the saved token and site session are all cleared.
            _dataProviderService.HttpDataProvider.PeltenoSiteSession = "";
            _webBrowserManagerService.RemoveCookie(CookieUri, "PHPSESSID");
            ResetWebSessionSettings();
        }

        protected virtual void OnLoggedIn(AuthLoginEventArgs e)
        {
            // Copying the delegate first means an unsubscribe on another thread between the check
            // and the call cannot cause a null invocation.
            var handler = LoggedIn;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void OnLoggedOut()
        {
            var handler = LoggedOut;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void AuthorizationProvider_OnStateChanged(object sender, AuthChangeEventArgs e)
        {
            // Cached fields are updated before anything can throw, so the properties show the new
            // state even if saving or the event monitor fails.
            _isAuthorized = e.Authorized;
            _accountId = e.AccountId;
            _userName = e.UserName;
            _token = e.Token;

            try
            {
                if (e.Authorized)
                {
                    UpdateAuthSessionSettings(e.Token, e.AccountId, e.UserName);
                    _contentClientService.EventMonitor.Start(e.AccountId);
                }
                else
                {
                    ResetWebSessionSettings();
                    _contentClientService.EventMonitor.Stop();
                }
            }
            finally
            {
                // Raising the events in finally means LoggedIn or LoggedOut fires even when saving
                // settings or starting or stopping the monitor throws. That exception still
                // propagates afterwards.
                if (e.Authorized)
                {
                    OnLoggedIn(new AuthLoginEventArgs(e.UserName));
                }
                else
                {
                    OnLoggedOut();
                }
            }
        }

        private static void UpdateAuthSessionSettings(string authToken, string accountId, string authTokenUserName)
        {
            Settings.Default.AuthToken = authToken;
            Settings.Default.AccountId = accountId;
            Settings.Default.AuthTokenUserName = authTokenUserName;
                Settings.Default.SiteSession = null;
            Settings.Default.Save();
        }

        private static void ResetWebSessionSettings()
        {
            // Only the token and site session are cleared. AccountId and AuthTokenUserName stay
            // saved.
            Settings.Default.AuthToken = string.Empty;
            Settings.Default.SiteSession = string.Empty;
            Settings.Default.Save();
        }
    }
}
