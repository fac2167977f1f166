/*
 * Runs the content service against the cloud server from the class fixture: profile registration
 * and sign-in, leases pulled by the account profile trigger, and the scheduler's background work
 * on bundles. Background results are awaited with WaitFor, which polls a condition instead of
 * waiting a fixed time. The scheduler is started and stopped around each phase, and lease changes
 * are made only while it is stopped. The last test also starts the web server and reads the
 * downloaded bundle over HTTP.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using ContentService.WebApplication;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DalraRex;
using Portable.Core.Models;
using Xunit;

namespace Service.Tests
{
    public class ServiceTests : IClassFixture<CloudFixture>
    {
        /// <summary>
        /// Checks the condition first, then every 250 ms until it holds or the deadline passes;
        /// false means it timed out, which the tests turn into a failed assert.
        /// </summary>
        private static async Task<bool> WaitFor(Func<Task<bool>> condition, int seconds = 30)
        {
            for (var end = DateTime.Now.AddSeconds(seconds); DateTime.Now < end; await Task.Delay(250))
            {
                if (await condition()) return true;
            }
            return false;
        }

        [Fact]
        public async Task ProfileFromACloudTokenSignsInAndListsItsLeases()
        {
            using (var f = new ServiceFixture())
            {
                // RegisterProfile signs in to the cloud server, posts the profile and returns a
                // session token for the account.
                var token = await CloudFixture.RegisterProfile(f.Service);

                Assert.True(f.Service.IsTokenValid(token));
                Assert.False(f.Service.IsTokenValid("not-a-session"));
                Assert.Equal(CloudFixture.AccountId, (await f.Service.GetSession(token)).AccountId);

                // The account profile trigger pulls the leases; their ids are sorted so the check
                // does not depend on the order returned.
                await (await f.Service.Controllers.GetTriggersController(CloudFixture.AccountId)).UpdateAccountProfile();
                var leases = await (await f.Service.Controllers.GetLeasesController(CloudFixture.AccountId)).Get();
                Assert.Equal(new[] { "lease-1", "lease-2" }, leases.Select(l => l.Id).OrderBy(id => id));
            }
        }

        /// <summary>
        /// A lease taken off the device loses its bundle's storage record and worker on the next
        /// unlink run; the covers stay; taking it offline again brings the bundle back.
        /// </summary>
        [Fact]
        public async Task LeaseTakenOffTheDeviceDropsItsBundle()
        {
            using (var f = new ServiceFixture())
            {
                await CloudFixture.RegisterProfile(f.Service);
                await (await f.Service.Controllers.GetTriggersController(CloudFixture.AccountId)).UpdateAccountProfile();
                var leases = await f.Service.Controllers.GetLeasesController(CloudFixture.AccountId);
                var bundles = await f.Service.Controllers.GetBundlesController();
                var files = f.Database.GetStorageFileTable();
                // The bundle counts as kept when its storage record exists and catalog-1 lists
                // exactly one available bundle.
                Func<Task<bool>> kept = async () => await files.Select("res-bundle-1") != null
                    && (await bundles.GetAvailableBundles(new[] { "catalog-1" })).Length == 1;
                Func<Task<bool>> bundleWorker = async () => (await (await f.Service.Controllers.GetMaintanceController()).GetWorkersInfo())
                    .Any(w => w.EntityKind == DownloadEntityKind.CONTENT_BUNDLE);

                await leases.Patch("lease-1", new PatchLeaseRequest { AvaialableOffline = true });
                await f.Service.StartScheduler();
                Assert.True(await WaitFor(kept));
                await f.Service.StopScheduler();

                await leases.Patch("lease-1", new PatchLeaseRequest { AvaialableOffline = false });
                await f.Service.StartScheduler();
                // After the lease is no longer offline, both the storage record and every bundle
                // download worker must be gone, while the cover record must remain.
                Assert.True(await WaitFor(async () => await files.Select("res-bundle-1") == null && !await bundleWorker()));
                Assert.NotNull(await files.Select("res-cover-1"));
                await f.Service.StopScheduler();

                // Making the lease offline again must bring back both the bundle record and the
                // available bundle.
                await leases.Patch("lease-1", new PatchLeaseRequest { AvaialableOffline = true });
                await f.Service.StartScheduler();
                Assert.True(await WaitFor(kept));
                await f.Service.StopScheduler();
            }
        }

        /// <summary>
        /// The scheduler fetches the offline lease's bundle, downloads it with a valid checksum and
        /// serves its entries; after a restart a damaged file is found by its checksum and fetched again.
        /// </summary>
        [Fact]
        public async Task SchedulerDownloadsTheOfflineBundleAndFetchesADamagedOneAgain()
        {
            using (var f = new ServiceFixture())
            {
                await CloudFixture.RegisterProfile(f.Service);
                await (await f.Service.Controllers.GetTriggersController(CloudFixture.AccountId)).UpdateAccountProfile();
                await (await f.Service.Controllers.GetLeasesController(CloudFixture.AccountId)).Patch("lease-1", new PatchLeaseRequest { AvaialableOffline = true });

                var bundles = await f.Service.Controllers.GetBundlesController();
                Func<Task<bool>> available = async () => (await bundles.GetAvailableBundles(new[] { "catalog-1" })).Length == 1;

                await f.Service.StartScheduler();
                Assert.True(await WaitFor(available));
                await f.Service.StopScheduler();

                var path = f.Paths.FormatPathTo("res-bundle-1");
                var good = File.ReadAllBytes(path);
                // Zeros of the same length leave the file size unchanged, so only a content check
                // such as the checksum can tell it is damaged.
                File.WriteAllBytes(path, new byte[good.Length]);

                // The controllers taken before the restart came from the old service, so the
                // bundles controller is fetched again.
                f.Restart();
                bundles = await f.Service.Controllers.GetBundlesController();
                await f.Service.StartScheduler();
                // Waits until the file on disk matches the original bytes again, then until the
                // bundle is listed as available.
                Assert.True(await WaitFor(async () => File.ReadAllBytes(path).SequenceEqual(good)));
                Assert.True(await WaitFor(available));
                await f.Service.StopScheduler();

                // The kept container is served over HTTP: its file list, and a ranged read answered 206.
                var server = new WebServer(f.Service, new Uri("http://localhost:60219/"));
                server.Start();
                try
                {
                    Assert.Equal(WebServer.StartState.Success, server.GetStartupState());
                    using (var http = new HttpClient { BaseAddress = new Uri("http://localhost:60219/") })
                    {
                        var files = await http.GetStringAsync("api/catalog/catalog-1/bundles/latest/files");
                        Assert.Contains("text/chapter1.txt", files);
                        var ranged = new HttpRequestMessage(HttpMethod.Get, "api/catalog/catalog-1/bundles/latest/file_data/text/chapter1.txt");
                        // Range 0-6 is inclusive, seven bytes, expected to read content.
                        ranged.Headers.Range = new RangeHeaderValue(0, 6);
                        var answer = await http.SendAsync(ranged);
                        Assert.Equal(HttpStatusCode.PartialContent, answer.StatusCode);
                        Assert.Equal("content", await answer.Content.ReadAsStringAsync());
                        // A suffix range is the file's last bytes.
                        var suffix = new HttpRequestMessage(HttpMethod.Get, ranged.RequestUri);
                        // RangeHeaderValue(null, 12) sends bytes=-12, the last twelve bytes,
                        // expected to be chapter1.txt.
                        suffix.Headers.Range = new RangeHeaderValue(null, 12);
                        Assert.Equal("chapter1.txt", await (await http.SendAsync(suffix)).Content.ReadAsStringAsync());
                    }
                }
                finally
                {
                    // Runs even when an assert above fails, so the server does not outlive the
                    // test.
                    server.Stop();
                }
            }
        }
    }
}
