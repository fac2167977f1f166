/*
 * Exercises the ObbetroApi clients against a local CloudApiServer that CloudFixture starts once
 * for the class and disposes afterwards. SignIn runs the full auth chain (session, auth code,
 * access token, single account) and wraps the result in AuthData, which the client and chat APIs
 * take as their credentials. The tests cover token refresh and revocation, lease binding, refused
 * licence and signature calls, storage file metadata, chat message sync, usage logging and the 401
 * path. All of them rely on the accounts, leases, catalogs and channels seeded from the cloud-data
 * folder.
 */
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Client.REST.Exceptions;
using CloudApi;
using DalraRex;
using PelmeMex;
using PelmeMex.Interfaces;
using Xunit;

namespace Cloud.Tests
{
    /// <summary>Starts the cloud stand-in on the port of the App.config roots, seeded from its data folder.</summary>
    public class CloudFixture : IDisposable
    {
        public readonly CloudApiServer Server;

        public CloudFixture()
        {
            // The port comes from the IdRoot app setting, so the API roots in App.config reach
            // this server; its data is loaded from cloud-data beside the test binaries.
            var port = new Uri(ConfigurationManager.AppSettings["IdRoot"]).Port;
            Server = new CloudApiServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-data"));
            Server.Start();
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// Holds the token and account that the client and chat APIs read for authorised calls.
    /// </summary>
    class AuthData : IAuthDataProvider
    {
        public AccessToken Token { get; set; }
        public Account Account { get; set; }
    }

    public class CloudApiTests : IClassFixture<CloudFixture>
    {
        const string ClientId = "<client-id>", ClientSecret = "<client-secret>";
        readonly CloudFixture _cloud;

        public CloudApiTests(CloudFixture cloud) { _cloud = cloud; }

        static async Task<AuthData> SignIn()
        {
            var auth = ObbetroApi.GetAuthApi();
            var session = await auth.OpenSession("reader@example.test", "reader-pass");
            var token = await auth.GetAccessToken(await auth.GetAuthCode(session, ClientId), ClientId, ClientSecret);
            // Single throws unless the signed-in user has exactly one account.
            return new AuthData { Token = token, Account = (await auth.GetAccounts(token)).Single() };
        }

        [Fact]
        public async Task LocalSignInCodeTokenAndRefresh()
        {
            var auth = ObbetroApi.GetAuthApi();
            await Assert.ThrowsAsync<AuthorizationClientRestException>(() => auth.OpenSession("reader@example.test", "wrong"));
            var session = await auth.OpenSession("reader@example.test", "reader-pass");
            var code = await auth.GetAuthCode(session, ClientId);
            var token = await auth.GetAccessToken(code, ClientId, ClientSecret);
            Assert.Equal("user-1", (await auth.GetMe(token)).Id);
            // An auth code can be exchanged only once; the second exchange is rejected.
            await Assert.ThrowsAsync<AuthorizationClientRestException>(() => auth.GetAccessToken(code, ClientId, ClientSecret));

            var renewed = await auth.RefreshToken(token, ClientId, ClientSecret);
            Assert.Equal("user-1", (await auth.GetMe(renewed)).Id);
            // After a refresh the old token is no longer accepted, either for calls or for another
            // refresh.
            await Assert.ThrowsAsync<AuthorizationClientRestException>(() => auth.GetMe(token));
            await Assert.ThrowsAsync<AuthorizationClientRestException>(() => auth.RefreshToken(token, ClientId, ClientSecret));
        }

        [Fact]
        public async Task LeasesBindThenUnbind()
        {
            var client = ObbetroApi.GetClientApi(await SignIn());
            var leases = (await client.GetLeases()).ToList();
            Assert.Equal(new[] { "lease-1", "lease-2" }, leases.Select(l => l.Id).OrderBy(i => i));
            Assert.Equal("First Book", leases.Single(l => l.Id == "lease-1").Catalog.Title.Default);

            var key = await client.CreateKey("device-of-test", "test machine");
            // Binding adds the key to the lease and unbinding removes it, which leaves the
            // returned lease with no keys.
            var bound = await client.Bind("lease-1", key.Number);
            Assert.Equal(key.Number, bound.Keys.Single().Number);
            var unbound = await client.Unbind("lease-1", key.Number);
            Assert.Empty(unbound.Keys);
        }

        [Fact]
        public async Task LicenceAndSignatureAreRefused()
        {
            var client = ObbetroApi.GetClientApi(await SignIn());
            // The server answers licence generation and signature generation with 403, which the
            // client maps to ForbiddenClientRestException.
            await Assert.ThrowsAsync<ForbiddenClientRestException>(() => client.GenerateLicense("lease-1", "00000001"));
            await Assert.ThrowsAsync<ForbiddenClientRestException>(() => ObbetroApi.GetPublicApi().GenerateSignature("catalog-1", "bundle-1", "00000001", new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public async Task StorageFileInfoMatchesItsBytes()
        {
            var client = ObbetroApi.GetClientApi(await SignIn());
            var bundle = (await ObbetroApi.GetPublicApi().GetCatalogBundles("catalog-1")).Single();
            var file = await client.GetStorageFile(bundle.ResourceId);
            var bytes = new WebClient().DownloadData(await client.GetDownloadLink(bundle.ResourceId));
            // Size is compared as a string, and CRC32 as the decimal string of the CRC-32C of the
            // downloaded bytes.
            Assert.Equal(bytes.Length.ToString(), file.Size);
            Assert.Equal(Force.Crc32.Crc32CAlgorithm.Compute(bytes).ToString(), file.CRC32);
        }

        [Fact]
        public async Task ChatBulkCreateThenFilteredPull()
        {
            var chat = ObbetroApi.GetChatApi(await SignIn());
            var channel = (await chat.GetChannels()).Single(c => c.Name == "Reading group");
            // since is the newest UpdatedAt already present, so the updatedAt-greater filter
            // should return only the message created below.
            var since = (await chat.GetMessages(channel.Id, null)).Max(m => m.UpdatedAt);
            var message = new ChannelMessage { Id = Guid.NewGuid().ToString("N"), Channel = channel.Id, Uri = "catalog-1", Body = "A note", Options = new EpubMessageOptions { Text = "note", Start = 3, Length = 4 } };

            var answer = await chat.UpdateMessagesAsync(new[] { message }, null, null);
            Assert.Equal(message.Id, answer.Create.Success.Single().Id);
            Assert.Empty(answer.Update.Success);

            var pulled = (await chat.GetMessages(channel.Id, since)).Single();
            Assert.Equal(message.Id, pulled.Id);
            // The options come back as EpubMessageOptions, so the options subtype survives the
            // round trip.
            Assert.Equal(4, ((EpubMessageOptions)pulled.Options).Length);
        }

        [Fact]
        public async Task UsageBatchIsRecorded()
        {
            var client = ObbetroApi.GetClientApi(await SignIn());
            var log = new CatalogUsageLog { CatalogId = "catalog-2", Version = "1.0.0.0", FilePath = "text/1.html", ClientId = ClientId, BeginDate = DateTime.UtcNow.AddMinutes(-5), EndDate = DateTime.UtcNow };
            await client.SendCatalogUsageBatch(new[] { log });
            // The server records each usage entry under the account id, which the test looks up as
            // account-1.
            Assert.Contains(_cloud.Server.CatalogUsage, u => u.Key == "account-1" && u.Value.CatalogId == "catalog-2" && u.Value.FilePath == "text/1.html");
        }

        [Fact]
        public async Task WrongTokenIsAnswered401()
        {
            var auth = await SignIn();
            // Assigned from a string; a token the server does not know must surface as
            // AuthorizationClientRestException on an ordinary call.
            auth.Token = "not-a-token";
            await Assert.ThrowsAsync<AuthorizationClientRestException>(() => ObbetroApi.GetClientApi(auth).GetLeases());
        }
    }
}
