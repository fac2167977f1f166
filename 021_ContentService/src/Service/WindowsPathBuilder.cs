/*
 * Works out three directories (storage, SQLite database and logs) once, when the object is built,
 * and builds file paths from them. Resource files and torrent files both go in the storage
 * directory, named after the resource id with a different extension.
 */
using System.Collections.Generic;
using System.IO;
using ContentService.Interfaces;

namespace ContentService.Service
{
    public class WindowsPathBuilder : IServicePathBuilder
    {
        private readonly string StorageRoot;

        private readonly string SqliteDatabaseRoot;

        private readonly string LogRoot;

        public WindowsPathBuilder()
        {
            // GetFullPath resolves each relative folder against the process's current directory at
            // construction, so changing the directory later does not move these roots.
            this.StorageRoot = Path.GetFullPath(@".\storage").ToString();
            this.SqliteDatabaseRoot = Path.GetFullPath(@".\dbv4").ToString();
            this.LogRoot = Path.GetFullPath(@".\logs").ToString();
        }

        public string GetSqliteDatabaseRoot()
        {
            return this.SqliteDatabaseRoot;
        }

        /// <summary>
        /// Yields the roots in a fixed order: storage, then database, then logs.
        /// </summary>
        public IEnumerable<string> EnumerateRoots()
        {
            yield return this.StorageRoot;
            yield return this.SqliteDatabaseRoot;
            yield return this.LogRoot;
        }

        public string FormatPathTo(string resourceId)
        {
            // For example, resourceId "abc" gives "<storage>\abc.ares". The id is not checked, so
            // any separators or ".." inside it become part of the path.
            return Path.Combine(this.StorageRoot, string.Format("{0}.ares", resourceId));
        }

        public string FormatTorrentPath(string resourceId)
        {
            return Path.Combine(this.StorageRoot, string.Format("{0}.torrent", resourceId));
        }

        public string FormatServiceLogName()
        {
            return Path.Combine(this.LogRoot, "content-service.log");
        }
    }
}
