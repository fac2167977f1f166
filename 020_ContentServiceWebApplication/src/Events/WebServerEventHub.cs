/*
 * Tracks which account owns each SignalR connection, registering the query-string account id with
 * the shared ConnectionsMapper on connect and removing the entry on disconnect.
 */
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR;

namespace ContentService.WebApplication.Events
{
    public class WebServerEventHub : Hub
    {
        public override Task OnConnected()
        {
            var accountId = Context.QueryString["AccountId"];
            ConnectionsMapper.Instance.Map(accountId, Context.ConnectionId);
            return base.OnConnected();
        }

        public override Task OnDisconnected(bool stopCalled)
        {
            // Removal is keyed by connection id alone, so the account id is not read again here.
            ConnectionsMapper.Instance.Unmap(Context.ConnectionId);
            return base.OnDisconnected(stopCalled);
        }
    }
}
