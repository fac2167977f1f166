/*
 * Polls a fixed API address with HEAD requests on a thread-pool timer and keeps three pieces of
 * state it reports through events: whether the address answered, which proxy the system assigns to
 * it, and whether that proxy is used. Start, Stop and Restart share one lock around the timer;
 * each Check runs on the timer's thread and raises its events there. Credentials set by
 * SetCredentials travel with the ProxyWrapper that requests use while the proxy is active.
 */
using System;
using System.Net;
using System.Threading;
using Client.Windows.Common.Services;
using PelmeMex;

namespace Client.Windows.Common.ConnectionTestService
{
    /// <summary>
    /// Checks, once at Start and then periodically, that the cloud API answers (any HTTP answer
    /// counts as online), through the system proxy when one is active, and tells when the state,
    /// the proxy or the proxy's demands change.
    /// </summary>
    public class ConnectionTestService : IConnectionTestService
    {
        private static readonly TimeSpan CheckPeriod = TimeSpan.FromSeconds(30);

        private readonly object _sync = new object();
        private readonly Uri _testUri;
        private Timer _timer;
        private bool? _isOnline;
        private bool _isProxyActive;

        public ConnectionTestService()
        {
            // The proxy state is read once here without raising ProxyChanged; later changes are
            // found by Check.
            _testUri = new Uri(ObbetroApi.Router.UsersMe());
            Proxy = new ProxyWrapper(WebRequest.GetSystemWebProxy());
            ProxyUri = Proxy.GetProxy(_testUri);
            _isProxyActive = !Proxy.IsBypassed(_testUri);
        }

        public bool? IsOnline => _isOnline;

        public ProxyWrapper Proxy { get; }

        public string ProxyLogin { get; private set; }

        public string ProxyPassword { get; private set; }

        public bool IsProxyActive
        {
            get { return _isProxyActive; }
            set
            {
                if (_isProxyActive == value)
                    return;
                _isProxyActive = value;
                ProxyChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Uri ProxyUri { get; private set; }

        public void Start()
        {
            lock (_sync)
            {
                // A second Start while running keeps the existing timer; the first check runs at
                // once, then every 30 seconds.
                if (_timer == null)
                    _timer = new Timer(_ => Check(), null, TimeSpan.Zero, CheckPeriod);
            }
        }

        public void Stop()
        {
            lock (_sync)
            {
                // Disposing the timer stops further ticks; a Check already running is not waited
                // for.
                _timer?.Dispose();
                _timer = null;
            }
        }

        public void Restart()
        {
            Stop();
            Start();
        }

        public void SetCredentials(string login, string password)
        {
            ProxyLogin = login;
            ProxyPassword = password;
            // An empty or null login clears the proxy credentials, while the given login and
            // password are still stored as they are.
            Proxy.Credentials = string.IsNullOrEmpty(login) ? null : new NetworkCredential(login, password);
        }

        public void ClearCredentials()
        {
            SetCredentials(null, null);
        }

        public event EventHandler<EventArgs> ConnectionStatusChanged;

        public event EventHandler<EventArgs> ProxyChanged;

        public event EventHandler<EventArgs> ProxyNeedAuthorization;

        public event EventHandler<EventArgs> ProxyConnectionInvalid;

        private void Check()
        {
            var proxyUri = Proxy.GetProxy(_testUri);
            if (proxyUri != ProxyUri)
            {
                ProxyUri = proxyUri;
                // The field is set directly, not through IsProxyActive, so a proxy change raises
                // ProxyChanged only once.
                _isProxyActive = !Proxy.IsBypassed(_testUri);
                ProxyChanged?.Invoke(this, EventArgs.Empty);
            }

            bool online;
            var request = (HttpWebRequest)WebRequest.Create(_testUri);
            request.Method = "HEAD";
            request.Timeout = 10000;
            // A null proxy sends the request directly, without the system proxy.
            request.Proxy = IsProxyActive ? (IWebProxy)Proxy : null;
            try
            {
                using (request.GetResponse())
                {
                    online = true;
                }
            }
            catch (WebException ex)
            {
                var response = ex.Response as HttpWebResponse;
                var proxyNeedsAuthorization = response != null && response.StatusCode == HttpStatusCode.ProxyAuthenticationRequired;
                // Any HTTP answer, even 404 or 500, counts as online; 407 counts as offline, as
                // does a failure with no answer, such as a timeout.
                online = response != null && !proxyNeedsAuthorization;
                if (proxyNeedsAuthorization)
                    ProxyNeedAuthorization?.Invoke(this, EventArgs.Empty);
                else if (response == null && IsProxyActive &&
                         (ex.Status == WebExceptionStatus.ConnectFailure || ex.Status == WebExceptionStatus.ProxyNameResolutionFailure))
                    ProxyConnectionInvalid?.Invoke(this, EventArgs.Empty);
                response?.Dispose();
            }

            // _isOnline starts null, so the first finished check always raises
            // ConnectionStatusChanged.
            if (_isOnline != online)
            {
                _isOnline = online;
                ConnectionStatusChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
}
