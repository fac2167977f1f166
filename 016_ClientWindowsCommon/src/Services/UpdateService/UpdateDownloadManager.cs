/*
 * Downloads an update installer into a fixed folder, naming each file from the application name
 * and version, and lists installers already in that folder. A download writes to a .tmp path
 * through WebClient and, on success, renames it to the final .exe name; on cancellation or error
 * it deletes the partial file. Results are reported twice, through the started, progress, and
 * completed events and through the task returned by DownloadVersionAsync. File names are built and
 * matched from one format string, so BuildFilePath and BuildFileNamePattern must stay in step.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Windows.Common.Services.UpdateService
{
    internal class UpdateDownloadManager : IDisposable
    {
        private readonly string _downloadPath;
        private readonly string _fileNameFormat;

        public UpdateDownloadManager(string downloadPath, string applicationName)
        {
            _downloadPath = downloadPath;
            // Doubled braces survive this first format; application name App gives App.{0}.exe,
            // and {0} is filled with the version later.
            _fileNameFormat = string.Format("{0}.{{0}}.exe", applicationName);
        }

        public event EventHandler<DownloadVersionStartedEventArgs> DownloadStarted;
        public event EventHandler<DownloadVersionProgressChangedEventArgs> DownloadProgressChanged;
        public event EventHandler<DownloadVersionCompletedEventArgs> DownloadCompleted;

        public void Dispose()
        {
        }

        /// <summary>
        /// Only builds the path and does not check that the file exists; IsOfflineAvailable does
        /// that.
        /// </summary>
        public string GetDownloadedVersionPath(Version version)
        {
            return BuildFilePath(version);
        }

	    public bool IsOfflineAvailable(Version version)
	    {
			return System.IO.File.Exists(BuildFilePath(version));
	    }

	    public Task<DownloadVersionResult> DownloadVersionAsync(VersionInfo releaseVersionInfo, CancellationToken cancellationToken)
        {
            if (releaseVersionInfo == null)
            {
                throw new ArgumentNullException("releaseVersionInfo");
            }

            var downloadUrl = releaseVersionInfo.DownloadUrl;
            var currentFilePath = BuildFilePath(releaseVersionInfo.Version, ".tmp");
            // The task is completed from WebClient's completion callback rather than by this
            // method, so awaiting it waits for the actual transfer.
            var tcs = new TaskCompletionSource<DownloadVersionResult>();
            try
            {
                using (var client = new WebClient())
                    {
                        // Cancelling the token asks the client to stop, and the transfer then ends
                        // through the same completion handler with Cancelled set.
                        var ctr = cancellationToken.Register(() => client.CancelAsync());
                        OnDownloadVersionStarted(new DownloadVersionStartedEventArgs(currentFilePath));
                        client.DownloadProgressChanged += (sender, e) => 
                            OnDownloadVersionProgressChanged(new DownloadVersionProgressChangedEventArgs(currentFilePath, e.BytesReceived, e.TotalBytesToReceive));
                        client.DownloadFileCompleted += (sender, e) =>
                        {
                            // The token registration is released once the transfer ends, whatever
                            // the outcome.
                            ctr.Dispose();
                            try
                            {
                                // On cancellation or error the partial file is removed and the
                                // temporary path is reported.
                                if (e.Cancelled || e.Error != null)
                                {
                                    File.Delete(currentFilePath);
                                }
                                else
                                {
                                    var newFilePath = BuildFilePath(releaseVersionInfo.Version);
                                    // File.Move throws if the final name already exists; the catch
                                    // below then deletes the temp file and faults the task.
                                    File.Move(currentFilePath, newFilePath);
                                    currentFilePath = newFilePath;
                                }
                            }
                            catch (Exception ex)
                            {
                                // Cleanup failures are swallowed so that the original exception is
                                // the one reported.
                                try
                                {
                                    File.Delete(currentFilePath);
                                }
                                catch (Exception)
                                {
                                }
                                // In this path the task faults instead of returning a result,
                                // while the event reports failure with the same exception.
                                tcs.TrySetException(ex);
                                OnDownloadVersionCompleted(new DownloadVersionCompletedEventArgs(false, e.Cancelled, releaseVersionInfo, currentFilePath, ex));
                                return;
                            }
                            // The event is raised before the task is completed, so handlers run
                            // before the task's result is set.
                            OnDownloadVersionCompleted(new DownloadVersionCompletedEventArgs(e.Error==null, e.Cancelled, releaseVersionInfo, currentFilePath, e.Error));
                            tcs.TrySetResult(new DownloadVersionResult(e.Error==null, e.Cancelled, releaseVersionInfo, currentFilePath, e.Error));
                        };

                        client.DownloadFileAsync(downloadUrl, currentFilePath);
                    }
            }
            catch (Exception e)
            {
                // Failures while setting up or starting the download fault the task, and
                // cancellation is taken from the token's state.
                tcs.TrySetException(e);
                OnDownloadVersionCompleted(new DownloadVersionCompletedEventArgs(false, cancellationToken.IsCancellationRequested, releaseVersionInfo, currentFilePath, e));
            }

            return tcs.Task;
        }

        public IEnumerable<DownloadedUpdateDescription> GetDownloadedUpdates()
        {
            // Returns null instead of throwing, so files whose product version does not parse are
            // dropped below.
            Func<string, Version> tryParseVersion = textVersion =>
            {
                Version version;
                if (!Version.TryParse(textVersion, out version))
                {
                    return null;
                }

                return version;
            };

            // Example: App.{0}.exe becomes the search pattern App.*.*.*.exe; each file's product
            // version from its metadata, not its name, decides the version reported.
            var searchPattern = BuildFileNamePattern();
            return
                Directory.EnumerateFiles(_downloadPath, searchPattern)
                    .Select(filePath =>
                        new
                        {
                            fileVersionInfo = FileVersionInfo.GetVersionInfo(filePath),
                            filePath
                        })
                    .Select(a => new {fileVersionInfo = a, version = tryParseVersion(a.fileVersionInfo.ProductVersion)})
                    .Where(a => a.version != null)
                    .Select(a => new DownloadedUpdateDescription(a.fileVersionInfo.filePath, a.version));
        }

        protected virtual void OnDownloadVersionStarted(DownloadVersionStartedEventArgs e)
        {
            var handler = DownloadStarted;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnDownloadVersionProgressChanged(DownloadVersionProgressChangedEventArgs e)
        {
            var handler = DownloadProgressChanged;
            if (handler != null) handler(this, e);
        }

        protected virtual void OnDownloadVersionCompleted(DownloadVersionCompletedEventArgs e)
        {
            var handler = DownloadCompleted;
            if (handler != null) handler(this, e);
        }

        private string BuildFilePath(Version version, string ext = null)
        {
            // With no extension the format is used as is; otherwise only its last extension, .exe,
            // is replaced.
            var fileNamePattern = string.IsNullOrEmpty(ext) ? _fileNameFormat : Path.ChangeExtension(_fileNameFormat, ext);
            // The folder path becomes part of the format string, so it must not contain braces, or
            // string.Format throws FormatException.
            return string.Format(Path.Combine(_downloadPath, fileNamePattern), version);
        }

        private string BuildFileNamePattern()
        {
            return _fileNameFormat.Replace("{0}", "*.*.*");
        }

        /// <summary>
        /// Pairs a downloaded installer's path with the version read from its file metadata.
        /// </summary>
        public class DownloadedUpdateDescription
        {
            private readonly string _filePath;
            private readonly Version _version;

            public DownloadedUpdateDescription(string filePath, Version version)
            {
                _filePath = filePath;
                _version = version;
            }

            public string FilePath
            {
                get { return _filePath; }
            }

            public Version Version
            {
                get { return _version; }
            }
        }
    }
}
