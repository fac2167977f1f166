extern alias webapiformatting;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.Owin.Cors;
using Microsoft.Owin.Hosting;
using Newtonsoft.Json;
using Owin;
using Xunit;

namespace WebHost.Tests
{
    public class TestHub : Hub
    {
        internal static readonly Dictionary<string, string> Accounts = new Dictionary<string, string>();

        public override Task OnConnected()
        {
            lock (Accounts) Accounts[Context.QueryString["AccountId"]] = Context.ConnectionId;
            return base.OnConnected();
        }
    }

    public class Item
    {
        [JsonProperty("account_id")]
        public string AccountId { get; set; }
    }

    public class ItemsController : ApiController
    {
        public Item Post([FromBody] Item item)
        {
            return new Item { AccountId = item.AccountId + "!" };
        }

        public HttpResponseMessage Get()
        {
            var bytes = Enumerable.Range(0, 100).Select(i => (byte)i).ToArray();
            var response = new HttpResponseMessage(HttpStatusCode.PartialContent);
            var range = Request.Headers.Range.Ranges.First();
            response.Content = new PushStreamContent((stream, content, context) =>
            {
                using (stream) stream.Write(bytes, (int)range.From.Value, (int)(range.To.Value - range.From.Value + 1));
            }, "application/octet-stream");
            response.Content.Headers.ContentLength = range.To.Value - range.From.Value + 1;
            return response;
        }
    }

    public class WebHostTests
    {
        private static string FreeUrl()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return "http://localhost:" + port + "/";
        }

        [Fact]
        public async Task HubContextCallReachesSignalRClient()
        {
            var url = FreeUrl();
            using (WebApp.Start(new StartOptions(url), app => { app.UseCors(CorsOptions.AllowAll); app.MapSignalR(); }))
            using (var connection = new HubConnection(url, "AccountId=acc1"))
            {
                var received = new TaskCompletionSource<string>();
                connection.CreateHubProxy("TestHub").On("Hello", (string text, int[] numbers) => received.TrySetResult(text + numbers.Sum()));
                await connection.Start();

                string connectionId;
                lock (TestHub.Accounts) connectionId = TestHub.Accounts["acc1"];
                Assert.Equal(connection.ConnectionId, connectionId);
                GlobalHost.ConnectionManager.GetHubContext<TestHub>().Clients.Client(connectionId).Hello("sum", new[] { 1, 2 });

                Assert.Same(received.Task, await Task.WhenAny(received.Task, Task.Delay(10000)));
                Assert.Equal("sum3", await received.Task);
            }
        }

        [Fact]
        public async Task WebApiControllerAnswersThroughWebApp()
        {
            var url = FreeUrl();
            var config = new HttpConfiguration();
            config.Routes.MapHttpRoute("Items", "api/items", new { controller = "Items" });
            using (WebApp.Start(new StartOptions(url), app => { app.UseCors(CorsOptions.AllowAll); app.UseWebApi(config); }))
            using (var client = new HttpClient())
            {
                var posted = await client.PostAsync(url + "api/items", new StringContent("{\"account_id\":\"a\"}", Encoding.UTF8, "application/json"));
                Assert.Equal("{\"account_id\":\"a!\"}", await posted.Content.ReadAsStringAsync());

                var request = new HttpRequestMessage(HttpMethod.Get, url + "api/items");
                request.Headers.Range = new RangeHeaderValue(10, 19);
                var ranged = await client.SendAsync(request);
                Assert.Equal(HttpStatusCode.PartialContent, ranged.StatusCode);
                Assert.Equal(Enumerable.Range(10, 10).Select(i => (byte)i).ToArray(), await ranged.Content.ReadAsByteArrayAsync());
            }
        }
    }
}
