/*
 * Starts one CloudApiServer for the xunit "Client" collection and composes the client services
 * against it. The server listens on the port of the IdRoot app setting and serves the cloud-data
 * folder under the test base directory. The services are registered by
 * App<TestAppStart>.Initialize, with TestApplication in place of IApplicationService. Every class
 * marked [Collection("Client")] shares this fixture, and tests may call Compose again for fresh
 * registrations. The two tests here drive the update check and installer download, and the OAuth2
 * code sign-in, against that server.
 */
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Client.Windows.Common;
using Client.Windows.Common.Services;
using CloudApi;
using MvvmCross.Platform;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The cloud stand-in on the port of the App.config roots, and the client services as
    /// App&lt;T&gt;.Initialize registers them.
    /// </summary>
    public class CloudFixture : IDisposable
    {
        public readonly CloudApiServer Server;

        public CloudFixture()
        {
            // Only IdRoot's port is taken, since the client reaches the cloud through the
            // App.config roots; a missing IdRoot setting makes new Uri throw and no test in the
            // collection runs.
            var port = new Uri(ConfigurationManager.AppSettings["IdRoot"]).Port;
            Server = new CloudApiServer(port, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "cloud-data"));
            Server.Start();
            Compose();
        }

        /// <summary>
        /// Fresh client services, registered as the shell registers them.
        /// </summary>
        public static void Compose()
        {
            // Initialize registers every client service first, so the TestApplication registration
            // below comes after it and replaces the one Initialize made.
            new App<TestAppStart>().Initialize();
            // The real ApplicationService reads the version of the running program's exe, which
            // the test host has not: the tests' application is version 1.0.
            Mvx.RegisterType<IApplicationService>(() => new TestApplication());
        }

        public void Dispose() => Server.Dispose();
    }

    /// <summary>
    /// The "Client" name links this definition to each class marked [Collection("Client")]: their
    /// tests run one at a time and share a single CloudFixture.
    /// </summary>
    [CollectionDefinition("Client")]
    public class ClientCollection : ICollectionFixture<CloudFixture>
    {
    }

    public class TestApplication : IApplicationService
    {
        public Version ApplicationVersion => new Version(1, 0, 0, 0);
        /// <summary>
        /// A new GUID in the N format (32 hex digits, no hyphens) gives each instance a name of its
        /// own.
        /// </summary>
        public string ApplicationName { get; } = "client-tests-" + Guid.NewGuid().ToString("N");
        public System.Globalization.CultureInfo CurrentCulture => System.Globalization.CultureInfo.InvariantCulture;
        public System.Globalization.CultureInfo CurrentCultureUi => System.Globalization.CultureInfo.InvariantCulture;
        public event CurrentCultureChangedEventHandler CurrentCultureChanged;
        /// <summary>
        /// Culture changes, restart, close and update start are not supported here, so a test that
        /// reaches one of them fails with NotSupportedException.
        /// </summary>
        public void ChangeCulture(System.Globalization.CultureInfo c, System.Globalization.CultureInfo ui) => throw new NotSupportedException();
        public Task<bool> RestartAsync(bool force, CancellationToken t) => throw new NotSupportedException();
        public Task<bool> CloseAsync(bool force, CancellationToken t) => throw new NotSupportedException();
        public Task<bool> StartApplicationUpdateAsync(string path, CancellationToken t) => throw new NotSupportedException();
        public void SetCurrentApplicationCloseManager(IApplicationCloseManager m) => throw new NotSupportedException();
    }

    [Collection("Client")]
    public class ClientCloudTests
    {

        [Fact]
        public async Task UpdateCheckFindsTheNewVersionAndDownloadsItsInstaller()
        {
            var updates = Mvx.Resolve<IUpdateService>();
            var checkedOnce = new TaskCompletionSource<CheckForUpdateComplitedEventArgs>();
            // TrySetResult keeps a second CheckComplited event from throwing; only the first
            // result is kept.
            updates.CheckComplited += (s, e) => checkedOnce.TrySetResult(e);

            updates.ForceCheckForUpdates();
            // WhenAny does not throw on the 20-second timeout, so the IsCompleted assert is what
            // fails when no check completed.
            await Task.WhenAny(checkedOnce.Task, Task.Delay(20000));

            Assert.True(checkedOnce.Task.IsCompleted);
            // The check must find 1.1, which is newer than the 1.0 that TestApplication reports.
            Assert.Equal(new Version(1, 1, 0, 0), updates.LastCheckVersion.Version);
            var result = await updates.DownloadLastVersionAsync(CancellationToken.None);
            // The download's exception, if any, is the failure message.
            Assert.True(result.Successed, result.Exception?.ToString());
            Assert.True(updates.IsOfflineAvailable(new Version(1, 1, 0, 0)));
            // The installer is deleted so later runs do not start with it already on disk.
            File.Delete(result.FilePath);
        }

        [Fact]
        public async Task SignInPageCodeGivesTheCloudTokenAndAccount()
        {
            var client = Mvx.Resolve<IContentClientService>();
            var request = (HttpWebRequest)WebRequest.Create(client.OAuth2.GetAuthUri());
            // Without following the redirect, the sign-in page's Location header, which carries
            // the code, can be read here.
            request.AllowAutoRedirect = false;
            string location;
            using (var response = (HttpWebResponse)await request.GetResponseAsync())
                location = response.Headers[HttpResponseHeader.Location];

            var code = client.OAuth2.TryParseCodeUri(location);
            Assert.True(code.Success);
            Assert.False(code.IsWrongCode);
            await client.OAuth2.RequestToken(code.Code);

            Assert.False(string.IsNullOrEmpty(client.AppState.Token.Value));
            Assert.Equal("account-1", client.CurrentAccount.Account.Id);
        }
    }
}
