/*
 * Runs the content service inside the test process for this class's tests. ServiceFixture creates
 * a fresh temporary work directory and makes it the current directory. It then creates every
 * storage root, opens SqliteDatabase and starts WebServer on localhost:60119. Dispose undoes these
 * steps in reverse. Each test begins with SignIn, which composes the client services, reads the
 * code from the cloud's sign-in redirect and trades it for a token. The tests then check leases,
 * covers and software keys synced from the cloud, notes and bookmarks, proxy and cache-server
 * settings, and what a signed-out or wrong token gets. They share both servers' state, which is
 * why the proxy test restores direct settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Client.REST.Exceptions;
using Client.Windows.Common;
using DalraRex;
using Client.Windows.Common.Services;
using ContentService.Data.Sqlite;
using ContentService.WebApplication;
using ContentService.Service;
using ContentService.WindowsPlatform;
using MvvmCross.Platform;
using Pelteno.ContainerManager.V2;
using PelmeMex;
using PelmeMex.Interfaces;
using Portable.Core.Models;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The content service in this process over a fresh work dir, behind its web server on the
    /// address that 016 ContentServiceClient uses.
    /// </summary>
    public sealed class ServiceFixture : IDisposable
    {
        private readonly string _oldDir;
        private readonly SqliteDatabase _database;
        private readonly WebServer _server;

        public ServiceFixture()
        {
            // The N-format GUID makes a new directory for each run, so no data from an earlier run
            // is seen.
            WorkDir = Path.Combine(Path.GetTempPath(), "client-svc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkDir);
            // The old current directory is kept so that Dispose can restore it; while the fixture
            // lives, the whole process works in WorkDir.
            _oldDir = Environment.CurrentDirectory;
            Environment.CurrentDirectory = WorkDir;
            var paths = new WindowsPathBuilder();
            var files = new WindowsFilesStorage();
            // Each root is created before the database and the server use it; Wait blocks because
            // a constructor cannot await.
            foreach (var root in paths.EnumerateRoots())
                files.EnsurePathExist(root).Wait();
            _database = new SqliteDatabase(paths);
            _server = new WebServer(new ContentService.PelmeMex(paths, files, _database), new Uri("http://localhost:60119/"));
            _server.Start();
            // A failed listen becomes an exception here, so the tests do not run against an
            // address nobody serves.
            if (_server.GetStartupState() != WebServer.StartState.Success)
                throw new InvalidOperationException("The service could not listen on http://localhost:60119/ (in use?)");
        }

        public string WorkDir { get; }

        public void Dispose()
        {
            // The server stops before the database is disposed, so no request runs on a closed
            // database; the current directory is restored before the delete, since Windows will
            // not delete a directory that is still current, and a locked file just leaves it
            // behind.
            _server.Stop();
            _database.Dispose();
            Environment.CurrentDirectory = _oldDir;
            try { Directory.Delete(WorkDir, true); } catch (IOException) { }
        }
    }

    /// <summary>
    /// CloudAuth carries the signed-in client's token and account into ObbetroApi calls.
    /// </summary>
    class CloudAuth : IAuthDataProvider
    {
        public AccessToken Token { get; set; }
        public Account Account { get; set; }
    }

    [Collection("Client")]
    public class ClientServiceTests : IClassFixture<ServiceFixture>
    {
        /// <summary>
        /// Taking ServiceFixture makes xunit create it before this class's first test and dispose
        /// it after the last.
        /// </summary>
        public ClientServiceTests(ServiceFixture service)
        {
        }

        /// <summary>
        /// Sign-in as the shell does it: the cloud's sign-in page, the code, the token, then the
        /// profile on the service and its session token.
        /// </summary>
        internal static async Task<IContentClientService> SignIn()
        {
            // Fresh services on each call keep one test's sign-in or sign-out from carrying into
            // the next.
            CloudFixture.Compose();
            var client = Mvx.Resolve<IContentClientService>();
            var request = (HttpWebRequest)WebRequest.Create(client.OAuth2.GetAuthUri());
            // Not following the redirect leaves the code-bearing Location header readable.
            request.AllowAutoRedirect = false;
            using (var response = (HttpWebResponse)await request.GetResponseAsync())
                await client.OAuth2.RequestToken(client.OAuth2.TryParseCodeUri(response.Headers[HttpResponseHeader.Location]).Code);
            return client;
        }

        [Fact]
        public async Task SignedInLibraryListsLeasesWithCoversAndMarksOneForDownload()
        {
            var client = await SignIn();
            Assert.True(client.AuthorizationProvider.IsAuthorized);
            Assert.Equal("account-1", client.AuthorizationProvider.Profile.AccountId);
            // A software key created for this device at the cloud, with its data there.
            var cloud = ObbetroApi.GetClientApi(new CloudAuth { Token = client.AppState.Token, Account = client.CurrentAccount.Account });
            // The key is bound to this machine's device info; created.Body later gives its
            // download link.
            var created = await cloud.CreateKey(Convert.ToBase64String(SkV2Api.GetDeviceInfoBytes()), "test");

            var leaseAdded = new TaskCompletionSource<LeaseChangedEventArgs>();
            client.EventMonitor.LeaseAdded += (s, e) => leaseAdded.TrySetResult(e);
            client.EventMonitor.Start(client.AuthorizationProvider.Profile.AccountId);
            // The monitor is started, and given a second, before ForceUpdate, so that a lease the
            // update adds can raise LeaseAdded.
            await Task.Delay(1000);

            await client.ProfileProvider.ForceUpdate(client.AuthorizationProvider.Profile.AccountId);
            var leases = await client.LeaseProvider.Get();
            // Ids are sorted so that the check does not depend on the order the provider returns.
            Assert.Equal(new[] { "lease-1", "lease-2" }, leases.Select(l => l.Id).OrderBy(i => i));
            // The service fetches covers on its next sync (every 30 s).
            var cover = false;
            // Up to 45 polls one second apart cover a full 30-second sync with some margin; the
            // loop stops as soon as cover is true.
            for (var i = 0; i < 45 && !(cover = await client.CatalogProvider.CoverExists(leases.First().Catalog.Id)); i++)
                await Task.Delay(1000);
            Assert.True(cover, "cover");

            // The same sync brings the account's software keys and their data; binding one goes to the cloud.
            var key = Assert.Single(await client.KeysProvider.Get());
            byte[] data = null;
            // Until the sync brings the key's data, GetData throws ClientRestBaseException, so the
            // call is retried each second; after 15 failures data stays null and the assert below
            // fails.
            for (var i = 0; i < 15 && data == null; i++)
                try { data = await client.KeysProvider.GetData(key.Number); } catch (ClientRestBaseException) { await Task.Delay(1000); }
            // The data must match, byte for byte, what the cloud's own download link returns.
            Assert.Equal(new WebClient().DownloadData(await cloud.GetDownloadLink(created.Body)), data);
            Assert.Contains((await client.LeaseProvider.Bind("lease-2", key.Number)).Keys, k => k.Number == key.Number);
            // After Unbind, Keys may be null, which counts as an empty list.
            Assert.DoesNotContain((await client.LeaseProvider.Unbind("lease-2", key.Number)).Keys ?? new SoftwareKey[0], k => k.Number == key.Number);

            await client.LeaseProvider.SetLeaseAvailable("lease-1", true);
            Assert.True((await client.LeaseProvider.Get("lease-1")).AvailableOffline, "offline");

            // Waits at most 10 seconds for LeaseAdded; the IsCompleted assert reports a timeout.
            await Task.WhenAny(leaseAdded.Task, Task.Delay(10000));
            Assert.True(leaseAdded.Task.IsCompleted, "LeaseAdded");
            client.EventMonitor.Stop();
        }

        [Fact]
        public async Task NoteAndBookmarkAreAddedAndReadBack()
        {
            await SignIn();
            var notes = Mvx.Resolve<INoteService>();
            var bookmarks = Mvx.Resolve<IBookmarkService>();
            var page = new Uri("lordarel://catalog/catalog-1/bundle/index.html");

            Assert.True(await notes.TryStartAsync());
            // Start and Length mark the note's range on the page.
            var note = await notes.AddAsync(page, "a note", new EpubMessageOptions { Start = 10, Length = 5 });
            Assert.Contains(await notes.GetValuesAsync(page), n => n.Id == note.Id && n.Body == "a note");

            Assert.True(await bookmarks.TryStartAsync());
            var bookmark = await bookmarks.AddAsync(page, null, new EpubMessageOptions { Start = 20, Length = 0 });
            Assert.Contains(await bookmarks.GetValuesAsync(page), b => b.Id == bookmark.Id);
        }

        [Fact]
        public async Task ProxyAndCacheServerSettingsReachTheService()
        {
            var client = await SignIn();
            await client.ServiceProxyProvider.SetProxy(ProxyType.Http, "127.0.0.2", 3128, "user", "pass");
            await client.ServiceProxyProvider.SetCacheServer(new CacheServerConfig { Enable = true, Address = "127.0.0.3", Port = "8080" });

            var proxy = await client.ServiceProxyProvider.GetProxy();
            var cache = await client.ServiceProxyProvider.GetCacheServer();
            Assert.Equal("127.0.0.2", proxy.Host);
            Assert.Equal(3128, proxy.Port);
            Assert.Equal("127.0.0.3", cache.Address);
            // The connection check must still pass with the proxy and cache server set.
            Assert.True(await client.CheckConnectionProvider.CheckConnectionToService());

            // The service uses these for its own cloud calls: back to direct for the other tests.
            await client.ServiceProxyProvider.SetProxy(ProxyType.None, null, 0, null, null);
            await client.ServiceProxyProvider.SetCacheServer(new CacheServerConfig { Enable = false });
        }

        [Fact]
        public async Task WrongTokenIsRefusedAndSignOutDropsTheHeader()
        {
            var client = await SignIn();
            client.AuthorizationProvider.Logout();
            // After Logout the client sends no session header, so lease and proxy calls are
            // refused.
            await Assert.ThrowsAsync<ClientRestBaseException>(() => client.LeaseProvider.Get());
            await Assert.ThrowsAsync<ClientRestBaseException>(() => client.ServiceProxyProvider.SetProxy(ProxyType.Http, "127.0.0.2", 3128, null, null));

            // ThrowsAnyAsync also accepts subclasses of ClientRestBaseException, which ThrowsAsync
            // would not.
            await Assert.ThrowsAnyAsync<ClientRestBaseException>(() => client.AuthorizationProvider.Authorize("wrong-token"));
            // A failed Authorize must not leave the client authorized.
            Assert.False(client.AuthorizationProvider.IsAuthorized);
            await Assert.ThrowsAsync<ClientRestBaseException>(() => client.LeaseProvider.Get());
        }
    }
}
