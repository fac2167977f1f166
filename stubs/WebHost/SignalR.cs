// Stand-in for the ASP.NET SignalR 2 server surface that 020 uses: Hub (Context.QueryString,
// Context.ConnectionId, OnConnected/OnDisconnected) and
// GlobalHost.ConnectionManager.GetHubContext<T>().Clients.All / Client(id) with dynamic calls.
// A dynamic call becomes a hub message {"H":hub,"M":method,"A":[args as Json.NET JSON]} queued on
// each addressed connection; SignalRHandler (MapSignalR) carries the queues to the clients.
using System;
using System.Collections.Specialized;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Hosting;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.AspNet.SignalR.Infrastructure;

namespace Microsoft.AspNet.SignalR
{
    /// <summary>
    /// Only Context and these two callbacks exist in this stub; the SignalR 2 Hub also has Clients,
    /// Groups and OnReconnected.
    /// </summary>
    public abstract class Hub
    {
        public HubCallerContext Context { get; set; }

        public virtual Task OnConnected()
        {
            return Task.CompletedTask;
        }

        public virtual Task OnDisconnected(bool stopCalled)
        {
            return Task.CompletedTask;
        }
    }

    public interface IHubContext
    {
        IHubConnectionContext<dynamic> Clients { get; }
    }

    public static class GlobalHost
    {
        public static IConnectionManager ConnectionManager { get; } = new ConnectionManager();
    }
}

namespace Microsoft.AspNet.SignalR.Hubs
{
    public class HubCallerContext
    {
        public HubCallerContext(NameValueCollection queryString, string connectionId)
        {
            QueryString = queryString;
            ConnectionId = connectionId;
        }

        public NameValueCollection QueryString { get; private set; }

        public string ConnectionId { get; private set; }
    }

    /// <summary>
    /// Only All and Client exist here; SignalR 2 also offers AllExcept, Clients, Group, Groups,
    /// User and Users.
    /// </summary>
    public interface IHubConnectionContext<T>
    {
        T All { get; }

        T Client(string connectionId);
    }
}

namespace Microsoft.AspNet.SignalR.Infrastructure
{
    public interface IConnectionManager
    {
        IHubContext GetHubContext<T>() where T : Hub;
    }

    internal class ConnectionManager : IConnectionManager
    {
        public IHubContext GetHubContext<T>() where T : Hub
        {
            return new HubContext(typeof(T));
        }

        private class HubContext : IHubContext, IHubConnectionContext<object>
        {
            private readonly Type _hub;

            public HubContext(Type hub)
            {
                _hub = hub;
            }

            public IHubConnectionContext<dynamic> Clients => this;

            public object All => new ClientProxy(_hub, c => c.Hubs.Contains(_hub));

            public object Client(string connectionId)
            {
                return new ClientProxy(_hub, c => c.Id == connectionId);
            }
        }

        private class ClientProxy : DynamicObject
        {
            private readonly Type _hub;
            private readonly Func<Connection, bool> _filter;

            public ClientProxy(Type hub, Func<Connection, bool> filter)
            {
                _hub = hub;
                _filter = filter;
            }

            public override bool TryInvokeMember(InvokeMemberBinder binder, object[] args, out object result)
            {
                Connections.Send(_hub, _filter, binder.Name, args);
                result = Task.CompletedTask;
                return true;
            }
        }
    }
}
