using System;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using ContentService.WebApplication;
using DalraRex;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Portable.Core.Enums;
using Portable.Core.Models;
using Portable.Core.Models.Requests;
using Xunit;

namespace Service.Tests
{
    /// <summary>
    /// The service behind its web server, driven over HTTP and SignalR as the client does.
    /// </summary>
    public class HttpTests : IClassFixture<CloudFixture>
    {
        /// <summary>
        /// One address serves the HttpClient, the WebServer and the SignalR HubConnection.
        /// </summary>
        private const string Url = "http://localhost:60219/";
        /// <summary>
        /// Read only by VendorUsageReachesTheCloud, to see what the cloud server recorded.
        /// </summary>
        private readonly CloudFixture _cloud;

        public HttpTests(CloudFixture cloud)
        {
            _cloud = cloud;
        }

        /// <summary>
        /// JsonConvert.SerializeObject(null) yields the text "null", so Json(null) sends a JSON
        /// null body with an application/json type.
        /// </summary>
        internal static StringContent Json(object body)
        {
            return new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// Gets a cloud token, posts the profile (with the given stub, else a default AuthStub) and
        /// expects 200, then posts the same token to auth/token and returns the Token of the
        /// AuthorizationResult.
        /// </summary>
        internal static async Task<string> SignIn(HttpClient http, AuthStub stub = null)
        {
            var cloudToken = await CloudFixture.SignIn();
            var created = await http.PostAsync("api/profiles", Json(new PostProfileRequest
            {
                AccountId = CloudFixture.AccountId, ObbetroToken = cloudToken, ClientSecret = "<client-secret>", ClientId = "<client-id>",
                AuthorizationInfo = stub ?? new AuthStub()
            }));
            Assert.Equal(HttpStatusCode.OK, created.StatusCode);
            var auth = await http.PostAsync("auth/token", Json(new PostAuthorizationRequest { AccountId = CloudFixture.AccountId, ObbetroToken = cloudToken }));
            return JsonConvert.DeserializeObject<AuthorizationResult>(await auth.Content.ReadAsStringAsync()).Token;
        }

        /// <summary>
        /// Runs the body against a fresh service behind the web server.
        /// </summary>
        internal static async Task Serve(Func<HttpClient, Task> body)
        {
            // The service fixture is disposed only after the finally block below has stopped the
            // server.
            using (var f = new ServiceFixture())
            using (var http = new HttpClient { BaseAddress = new Uri(Url) })
            {
                var server = new WebServer(f.Service, new Uri(Url));
                server.Start();
                try
                {
                    // A failed start fails the test before the body runs, and the finally block
                    // still stops the server.
                    Assert.Equal(WebServer.StartState.Success, server.GetStartupState());
                    await body(http);
                }
                finally
                {
                    server.Stop();
                }
            }
        }

        [Fact]
        public Task ProfileRegistersSignsInAndAnswersWithItsToken() => Serve(async http =>
        {
            var token = await SignIn(http);

            // The profile list answers without a token, while the profile of the caller needs one.
            Assert.Contains(CloudFixture.AccountId, await http.GetStringAsync("api/profiles"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.GetAsync("api/profiles/me")).StatusCode);
            http.DefaultRequestHeaders.Add("X-Access-Token", token);
            var me = JsonConvert.DeserializeObject<Profile>(await http.GetStringAsync("api/profiles/me"));
            Assert.Equal(CloudFixture.AccountId, me.AccountId);
            // A signed-in ping is answered with 204 and no content.
            Assert.Equal(HttpStatusCode.NoContent, (await http.PostAsync("api/state/ping", Json(null))).StatusCode);
        });

        private static Task<HttpResponseMessage> SetOffline(HttpClient http, string leaseId)
        {
            // Builds the PATCH method from its name and sets the model's AvaialableOffline flag,
            // spelled as the model spells it.
            return http.SendAsync(new HttpRequestMessage(new HttpMethod("PATCH"), "api/leases/" + leaseId) { Content = Json(new PatchLeaseRequest { AvaialableOffline = true }) });
        }

        [Fact]
        public Task StopAllDownloadsKeepsTheAccountsLeasesAndTakesThemOffline() => Serve(async http =>
        {
            http.DefaultRequestHeaders.Add("X-Access-Token", await SignIn(http));
            // The profile update runs first, so the service has the account's leases when lease-1
            // is patched.
            Assert.True((await http.PostAsync("api/triggers/update_profile", Json(null))).IsSuccessStatusCode);
            Assert.Equal(HttpStatusCode.OK, (await SetOffline(http, "lease-1")).StatusCode);

            Assert.True((await http.PostAsync("api/triggers/stop_download", Json(null))).IsSuccessStatusCode);

            var leases = JsonConvert.DeserializeObject<Lease[]>(await http.GetStringAsync("api/leases"));
            // Sorting the ids makes the check independent of the order the service lists them in.
            Assert.Equal(new[] { "lease-1", "lease-2" }, leases.Select(l => l.Id).OrderBy(id => id));
            Assert.All(leases, l => Assert.False(l.AvailableOffline));
        });

        [Fact]
        public Task LeaseChangeReachesTheAccountsSignalRClient() => Serve(async http =>
        {
            http.DefaultRequestHeaders.Add("X-Access-Token", await SignIn(http));
            Assert.True((await http.PostAsync("api/triggers/update_profile", Json(null))).IsSuccessStatusCode);

            var changed = new TaskCompletionSource<Lease[]>();
            // The query string names the account whose events this connection is to receive.
            using (var connection = new HubConnection(Url, "AccountId=" + CloudFixture.AccountId))
            {
                // The handler is registered before Start, so no event can arrive unhandled;
                // TrySetResult keeps only the first LeaseChanged.
                connection.CreateHubProxy("WebServerEventHub").On("LeaseChanged", (Lease[] leases) => changed.TrySetResult(leases));
                await connection.Start();

                Assert.Equal(HttpStatusCode.OK, (await SetOffline(http, "lease-1")).StatusCode);

                // WhenAny with a 15-second delay makes a missing event fail the test instead of
                // hanging it; Assert.Same checks which task finished first.
                Assert.Same(changed.Task, await Task.WhenAny(changed.Task, Task.Delay(15000)));
                Assert.True((await changed.Task).Single(l => l.Id == "lease-1").AvailableOffline);
            }
        });

        [Fact]
        public Task PasswordProfileSignsInAndIsRemoved() => Serve(async http =>
        {
            // Registers the profile with a password, so auth/token below signs in with the
            // password instead of a cloud token.
            await SignIn(http, new AuthStub { Type = AuthorizationType.UserPassword, Password = "pass-1" });
            Func<string, Task<HttpResponseMessage>> signIn = password =>
                http.PostAsync("auth/token", Json(new PostAuthorizationRequest { AccountId = CloudFixture.AccountId, Password = password }));
            Assert.Equal(HttpStatusCode.Unauthorized, (await signIn("wrong")).StatusCode);
            var auth = await signIn("pass-1");
            Assert.Equal(HttpStatusCode.OK, auth.StatusCode);
            // Deleting the profile needs a session token, even after a successful password
            // sign-in.
            Assert.Equal(HttpStatusCode.Unauthorized, (await http.DeleteAsync("api/profiles/" + CloudFixture.AccountId)).StatusCode);
            http.DefaultRequestHeaders.Add("X-Access-Token", JsonConvert.DeserializeObject<AuthorizationResult>(await auth.Content.ReadAsStringAsync()).Token);
            Assert.True(JsonConvert.DeserializeObject<Profile>(await http.GetStringAsync("api/profiles/me")).HasPassword);

            Assert.Equal(HttpStatusCode.NoContent, (await http.DeleteAsync("api/profiles/" + CloudFixture.AccountId)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await http.GetAsync("api/profiles/me")).StatusCode);
            // Once the profile is gone, both reading it and deleting it again give 404.
            Assert.Equal(HttpStatusCode.NotFound, (await http.DeleteAsync("api/profiles/" + CloudFixture.AccountId)).StatusCode);
        });

        [Fact]
        public Task InvalidatedTokensFailTheNextUpdateAndInvalidateTheProfile() => Serve(async http =>
        {
            http.DefaultRequestHeaders.Add("X-Access-Token", await SignIn(http));
            Assert.Equal(HttpStatusCode.NoContent, (await http.PostAsync("api/state/invalidate_tokens", Json(null))).StatusCode);
            // The update call itself still succeeds; the failure shows only as IsValid false on
            // the profile.
            Assert.True((await http.PostAsync("api/triggers/update_profile", Json(null))).IsSuccessStatusCode);
            Assert.False(JsonConvert.DeserializeObject<Profile>(await http.GetStringAsync("api/profiles/me")).IsValid);
        });

        /// <summary>
        /// A message added to a tracked channel reaches the cloud's channel on the next sync, and so does its removal.
        /// A newer message synced before in another tracked channel doesn't hide the channel's older messages.
        /// </summary>
        [Fact]
        public Task ChatMessageAndItsRemovalReachTheCloudChannel() => Serve(async http =>
        {
            http.DefaultRequestHeaders.Add("X-Access-Token", await SignIn(http));
            var trackNotes = new HttpRequestMessage(new HttpMethod("PATCH"), "api/chat/set_track/channel-notes") { Content = Json(new PostChatChannelTrackingRequest { Enabled = true }) };
            // channel-notes is tracked and synced with a new message first, so a newer message has
            // already been synced before channel-1 is tracked.
            Assert.True((await http.SendAsync(trackNotes)).IsSuccessStatusCode);
            Assert.True((await http.PostAsync("api/chat/messages/channel-notes", Json(new PostChatCreateMessagesRequest { Body = "A note" }))).IsSuccessStatusCode);
            Assert.True((await http.PostAsync("api/chat/force_update", Json(new PostChatForceUpdateRequest { TrackingChannelsUpdate = true }))).IsSuccessStatusCode);
            var track = new HttpRequestMessage(new HttpMethod("PATCH"), "api/chat/set_track/channel-1") { Content = Json(new PostChatChannelTrackingRequest { Enabled = true }) };
            Assert.True((await http.SendAsync(track)).IsSuccessStatusCode);
            var added = await http.PostAsync("api/chat/messages/channel-1", Json(new PostChatCreateMessagesRequest { Body = "Hello, group" }));
            // The id returned by the service is the one looked up in the cloud copy.
            var id = JsonConvert.DeserializeObject<ChannelMessage>(await added.Content.ReadAsStringAsync()).Id;

            var cloudToken = await CloudFixture.SignIn();
            // Forces a sync, then reads the channel messages directly from the cloud with the
            // cloud token; Single fails if the message is missing or appears twice.
            Func<Task<ChannelMessage>> synced = async () =>
            {
                Assert.True((await http.PostAsync("api/chat/force_update", Json(new PostChatForceUpdateRequest { TrackingChannelsUpdate = true }))).IsSuccessStatusCode);
                using (var cloud = new HttpClient())
                {
                    cloud.DefaultRequestHeaders.Add("X-Access-Token", cloudToken.Value);
                    cloud.DefaultRequestHeaders.Add("X-Account", CloudFixture.AccountId);
                    // The cloud's social root comes from App.config.
                    var messages = await cloud.GetStringAsync(ConfigurationManager.AppSettings["SocialRoot"] + "/channelMessages");
                    return JsonConvert.DeserializeObject<ChannelMessage[]>(messages).Single(m => m.Id == id);
                }
            };
            var message = await synced();
            Assert.Equal(new[] { "channel-1", "Hello, group" }, new[] { message.Channel, message.Body });
            Assert.Null(message.DeletedAt);
            var group = await http.PostAsync("api/chat/get_messages/channel-1", Json(new PostChatChannelMessagesRequest()));
            // message-1 was not posted by this test; its presence shows that the channel's older
            // messages were still fetched.
            Assert.Contains(JsonConvert.DeserializeObject<ChannelMessage[]>(await group.Content.ReadAsStringAsync()), m => m.Id == "message-1");

            Assert.True((await http.DeleteAsync("api/chat/messages/" + id)).IsSuccessStatusCode);
            // The removal reaches the cloud as a DeletedAt value on the same message, which Single
            // still finds.
            Assert.NotNull((await synced()).DeletedAt);
        });

        [Fact]
        public Task VendorUsageReachesTheCloud() => Serve(async http =>
        {
            // A fresh device model on each run keeps the Contains check below from matching a
            // record left by an earlier test on the same cloud server.
            var log = new VendorUsageLog { OS = "Linux", OSVersion = "6.1", DeviceModel = "test-box-" + Guid.NewGuid().ToString("N") };
            Assert.True((await http.PostAsync("api/stat/vendor", Json(log))).IsSuccessStatusCode);
            // Checked with no wait, so the test expects the upload to be finished by the time the
            // POST returns.
            Assert.Contains(_cloud.Server.VendorUsage, v => v.DeviceModel == log.DeviceModel && v.OS == "Linux" && v.OSVersion == "6.1");
            // An empty body is rejected with 400.
            Assert.Equal(HttpStatusCode.BadRequest, (await http.PostAsync("api/stat/vendor", new StringContent("", Encoding.UTF8, "application/json"))).StatusCode);
        });
    }

    /// <summary>
    /// A class of its own, so a stand-in of its own: the activated code adds leases there that the other tests don't expect.
    /// </summary>
    public class ActivationHttpTests : IClassFixture<CloudFixture>
    {
        /// <summary>
        /// After the first activation the leases come to two per catalog; a second use of the same
        /// code is refused with 403, and an empty code with 400.
        /// </summary>
        [Fact]
        public Task PackageCodeAddsItsLeasesOnce() => HttpTests.Serve(async http =>
        {
            http.DefaultRequestHeaders.Add("X-Access-Token", await HttpTests.SignIn(http));
            // Posts the code to the activate_code trigger with the session token already set.
            Func<string, Task<HttpResponseMessage>> activate = code => http.PostAsync("api/triggers/activate_code", HttpTests.Json(new PostActivateCodeRequest { Code = code }));

            Assert.True((await activate("CODE-1111-2222")).IsSuccessStatusCode);
            var leases = JsonConvert.DeserializeObject<Lease[]>(await http.GetStringAsync("api/leases"));
            Assert.Equal(new[] { "catalog-1", "catalog-1", "catalog-2", "catalog-2" }, leases.Select(l => l.Catalog.Id).OrderBy(id => id));
            Assert.Equal(HttpStatusCode.Forbidden, (await activate("CODE-1111-2222")).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await activate("")).StatusCode);
        });
    }
}
