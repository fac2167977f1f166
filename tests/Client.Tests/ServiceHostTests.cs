/*
 * Runs the built ContentService.exe as an outside process in two ways and checks what it leaves on
 * disk. One test hosts it under mono-service in a fresh temp folder and polls the ping endpoint
 * until it answers 204. It then checks the dbv4, storage and logs folders, sends SIGTERM to the
 * PID in the lock file and waits for the host to exit. The other test runs the exe with -cleanup
 * and expects its app-data folder to be gone.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Client.Tests
{
    /// <summary>
    /// The built ContentService.exe as its users run it (README): under mono-service, and with -cleanup.
    /// In the "Client" collection, which owns http://localhost:60119.
    /// </summary>
    [Collection("Client")]
    public class ServiceHostTests
    {
        /// <summary>
        /// Resolved four levels up from the test output folder into the service project's Debug
        /// build, so the service has to be built before these tests run.
        /// </summary>
        private static readonly string Exe = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory,
            "..", "..", "..", "..", "022_ContentService", "bin", "Debug", "ContentService.exe"));

        private static Process Start(string file, string arguments, string configHome)
        {
            // UseShellExecute must be false for the EnvironmentVariables set below to reach the
            // child process.
            var info = new ProcessStartInfo(file, arguments) { UseShellExecute = false };
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            // The cleanup test depends on the service finding its ElectronicEducationalPlatform
            // folder under this directory.
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = configHome;
            return Process.Start(info);
        }

        [Fact]
        public async Task ServiceStartsInItsHostAnswersPingAndEndsOnTerm()
        {
            var work = Path.Combine(Path.GetTempPath(), "host-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(work);
            // --no-daemon keeps mono-service in the foreground so the process can be waited on; -l
            // names the lock file that is later read as the PID to signal.
            var host = Start("mono-service", $"--no-daemon -d:{work} -l:{work}/service.lock {Exe}", work);
            try
            {
                var status = HttpStatusCode.ServiceUnavailable;
                using (var http = new HttpClient())
                {
                    // Polls every 500 ms for up to 60 s and stops at the first 204; a refused
                    // connection throws HttpRequestException, which is ignored while the service
                    // is starting.
                    for (var end = DateTime.Now.AddSeconds(60); status != HttpStatusCode.NoContent && DateTime.Now < end; await Task.Delay(500))
                    {
                        try { status = (await http.PostAsync("http://localhost:60119/api/state/ping", new StringContent(""))).StatusCode; }
                        catch (HttpRequestException) { }
                    }
                }
                Assert.Equal(HttpStatusCode.NoContent, status);
                foreach (var folder in new[] { "dbv4", "storage", "logs" })
                    Assert.True(Directory.Exists(Path.Combine(work, folder)), folder);

                // The lock file holds the service PID, and kill -TERM must make the host exit
                // within 30 s.
                Process.Start("kill", "-TERM " + File.ReadAllText(Path.Combine(work, "service.lock")).Trim()).WaitForExit();
                Assert.True(host.WaitForExit(30000));
            }
            finally
            {
                // Also runs when an assertion fails, so no host outlives the test; an IOException
                // on delete is ignored.
                if (!host.HasExited) host.Kill();
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
        }

        [Fact]
        public void CleanupDeletesTheAppDataFolder()
        {
            var configHome = Path.Combine(Path.GetTempPath(), "appdata-" + Guid.NewGuid().ToString("N"));
            var folder = Path.Combine(configHome, "ElectronicEducationalPlatform");
            Directory.CreateDirectory(Path.Combine(folder, "logs"));
            try
            {
                var cleanup = Start("mono", $"{Exe} -cleanup -timeout 100", configHome);
                Assert.True(cleanup.WaitForExit(30000));
                Assert.False(Directory.Exists(folder));
            }
            finally
            {
                try { Directory.Delete(configHome, true); } catch (IOException) { }
            }
        }
    }
}
