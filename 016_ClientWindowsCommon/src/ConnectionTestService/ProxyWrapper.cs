using System;
using System.Net;

namespace Client.Windows.Common.ConnectionTestService
{
    /// <summary>
    /// The system proxy with the credentials that the user gave for it.
    /// </summary>
    public class ProxyWrapper : IWebProxy
    {
        private readonly IWebProxy _systemProxy;

        public ProxyWrapper(IWebProxy systemProxy)
        {
            _systemProxy = systemProxy;
        }

        public ICredentials Credentials { get; set; }

        public Uri GetProxy(Uri destination)
        {
            return _systemProxy.GetProxy(destination);
        }

        public bool IsBypassed(Uri host)
        {
            return _systemProxy.IsBypassed(host);
        }
    }
}
