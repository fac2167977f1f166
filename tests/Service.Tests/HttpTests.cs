using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ContentService.WebApplication;
using DalraRex;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Portable.Core.Models;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// The service behind its web server, driven over HTTP and SignalR as the client does.
    /// </summary>
    public class HttpTests : IClassFixture<CloudFixture>
    {
        private const string Url = "http://localhost:60219/";

        private static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        private static async Task<string> SignIn(HttpClient http)
        {
            var cloudToken = await CloudFixture.SignIn();
            var created = await http.PostAsync("api/profiles", Json(new PostProfileRequest
            {
                AccountId = CloudFixture.AccountId, ObbetroToken = cloudToken, ClientSecret = "<client-secret>", ClientId = "<client-id>",
                AuthorizationInfo = new AuthStub()
            }));
            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            var auth = await http.PostAsync("auth/token", Json(new PostAuthorizationRequest { AccountId = CloudFixture.AccountId, ObbetroToken = cloudToken }));
            return JsonConvert.DeserializeObject<AuthorizationResult>(await auth.Content.ReadAsStringAsync()).Token;
        }

        [Fact]
        public async Task ProfileRegistersSignsInAndAnswersWithItsToken()
        {
            using (var f = new ServiceFixture())
            using (var http = new HttpClient { BaseAddress = new Uri(Url) })
            {
                var server = new WebServer(f.Service, new Uri(Url));
                server.Start();
                try
                {
                    Assert.Equal(WebServer.StartState.Success, server.GetStartupState());
                    var token = await SignIn(http);

                    Assert.Contains(CloudFixture.AccountId, await http.GetStringAsync("api/profiles"));
                    Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("api/profiles/me")).StatusCode);
                    http.DefaultRequestHeaders.Add("X-Access-Token", token);
                    var me = JsonConvert.DeserializeObject<Profile>(await http.GetStringAsync("api/profiles/me"));
                    Assert.Equal(CloudFixture.AccountId, me.AccountId);
                    Assert.Equal(HttpStatusCode.NoContent, (await http.PostAsync("api/state/ping", Json(null))).StatusCode);
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public async Task StopAllDownloadsKeepsTheAccountsLeasesAndTakesThemOffline()
        {
            using (var f = new ServiceFixture())
            using (var http = new HttpClient { BaseAddress = new Uri(Url) })
            {
                var server = new WebServer(f.Service, new Uri(Url));
                server.Start();
                try
                {
                    Assert.Equal(WebServer.StartState.Success, server.GetStartupState());
                    http.DefaultRequestHeaders.Add("X-Access-Token", await SignIn(http));
                    Assert.True((await http.PostAsync("api/triggers/update_profile", Json(null))).IsSuccessStatusCode);
                    var patch = new HttpRequestMessage(new HttpMethod("PATCH"), "api/leases/lease-1") { Content = Json(new PatchLeaseRequest { AvaialableOffline = true }) };
                    Assert.Equal(HttpStatusCode.OK, (await http.SendAsync(patch)).StatusCode);

                    Assert.True((await http.PostAsync("api/triggers/stop_download", Json(null))).IsSuccessStatusCode);

                    var leases = JsonConvert.DeserializeObject<Lease[]>(await http.GetStringAsync("api/leases"));
                    Assert.Equal(new[] { "lease-1", "lease-2" }, leases.Select(l => l.Id).OrderBy(id => id));
                    Assert.All(leases, l => Assert.False(l.AvailableOffline));
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public async Task LeaseChangeReachesTheAccountsSignalRClient()
        {
            using (var f = new ServiceFixture())
            using (var http = new HttpClient { BaseAddress = new Uri(Url) })
            {
                var server = new WebServer(f.Service, new Uri(Url));
                server.Start();
                try
                {
                    Assert.Equal(WebServer.StartState.Success, server.GetStartupState());
                    http.DefaultRequestHeaders.Add("X-Access-Token", await SignIn(http));
                    Assert.True((await http.PostAsync("api/triggers/update_profile", Json(null))).IsSuccessStatusCode);

                    var changed = new TaskCompletionSource<Lease[]>();
                    using (var connection = new HubConnection(Url, "AccountId=" + CloudFixture.AccountId))
                    {
                        connection.CreateHubProxy("WebServerEventHub").On("LeaseChanged", (Lease[] leases) => changed.TrySetResult(leases));
                        await connection.Start();

                        var patch = new HttpRequestMessage(new HttpMethod("PATCH"), "api/leases/lease-1") { Content = Json(new PatchLeaseRequest { AvaialableOffline = true }) };
                        Assert.Equal(HttpStatusCode.OK, (await http.SendAsync(patch)).StatusCode);

                        Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(15000)));
                        Assert.True((await changed.Task).Single(l => l.Id == "lease-1").AvailableOffline);
                    }
                }
                finally
                {
                    server.Stop();
                }
            }
        }
    }
}
