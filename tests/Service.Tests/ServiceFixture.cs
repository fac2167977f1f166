/*
 * Builds the content service over a fresh temporary folder that is made the process's current
 * directory. Start creates every path root, then the database and the service, and Restart repeats
 * that over the same folder.
 */
using System;
using System.IO;
using ContentService;
using ContentService.Data.Sqlite;
using ContentService.Service;
using ContentService.WindowsPlatform;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Service.Tests
{
    /// <summary>
    /// A service over a fresh work dir, built the way the service host builds it.
    /// </summary>
    internal sealed class ServiceFixture : IDisposable
    {
        private readonly string _oldDir;

        public ServiceFixture()
        {
            WorkDir = Path.Combine(Path.GetTempPath(), "svc-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(WorkDir);
            _oldDir = Environment.CurrentDirectory;
            // The current directory is process-wide, which is why parallel test runs are turned
            // off for the assembly; it is restored in Dispose.
            Environment.CurrentDirectory = WorkDir;
            Start();
        }

        public string WorkDir { get; private set; }
        public ContentService.PelmeMex Service { get; private set; }
        public SqliteDatabase Database { get; private set; }
        public WindowsPathBuilder Paths { get; private set; }

        public void Start()
        {
            Paths = new WindowsPathBuilder();
            var files = new WindowsFilesStorage();
            foreach (var root in Paths.EnumerateRoots())
            {
                // Roots are created synchronously before the database is opened over the same
                // paths.
                files.EnsurePathExist(root).Wait();
            }
            Database = new SqliteDatabase(Paths);
            Service = new ContentService.PelmeMex(Paths, files, Database);
        }

        public void Restart()
        {
            Database.Dispose();
            Start();
        }

        public void Dispose()
        {
            Database.Dispose();
            Environment.CurrentDirectory = _oldDir;
            // A file still held open makes the delete throw IOException; it is ignored and the
            // folder is left behind.
            try { Directory.Delete(WorkDir, true); } catch (IOException) { }
        }
    }
}
