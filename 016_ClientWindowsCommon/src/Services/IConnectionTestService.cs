/*
 * Describes a service that reports online status and proxy settings, can be started, stopped or
 * restarted, and holds proxy credentials. It raises events when the connection status changes, the
 * proxy changes, the proxy needs authorization or the proxy connection is invalid.
 */
using System;

namespace Client.Windows.Common.Services
{
    public interface IConnectionTestService
    {
        #region public properties

        /// <summary>
        /// The type is nullable, so null is a third possible value besides true and false.
        /// </summary>
        bool? IsOnline { get; }

        ConnectionTestService.ProxyWrapper Proxy { get; }

        string ProxyLogin { get; }

        string ProxyPassword { get; }

        bool IsProxyActive { get; set; }

        Uri ProxyUri { get; }

        #endregion

        #region public methods

        void Start();

        void Stop();

        void Restart();

        void SetCredentials(string login, string password);

        void ClearCredentials();

        #endregion

        #region public events

        event EventHandler<EventArgs> ConnectionStatusChanged;

        event EventHandler<EventArgs> ProxyChanged;

        event EventHandler<EventArgs> ProxyNeedAuthorization;

        event EventHandler<EventArgs> ProxyConnectionInvalid;

        #endregion
    }
}
