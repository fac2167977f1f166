/*
 * Immutable value that completes a download task and mirrors the completion event data: success
 * and cancellation flags, the version, the resulting file path, and any error.
 */
using System;

namespace Client.Windows.Common.Services
{
    /// <summary>
    /// Being a struct, default(DownloadVersionResult) has both flags false and null references; the
    /// download code here creates it only through the constructor.
    /// </summary>
    public struct DownloadVersionResult
    {
        private readonly bool _successed;
        private readonly bool _canceled;
        private readonly IReleaseVersionInfo _releaseVersionInfo;
        private readonly string _filePath;
        private readonly Exception _exception;

        public DownloadVersionResult(bool successed, bool canceled, IReleaseVersionInfo releaseVersionInfo, string filePath,
            Exception exception)
        {
            _successed = successed;
            _canceled = canceled;
            _releaseVersionInfo = releaseVersionInfo;
            _filePath = filePath;
            _exception = exception;
        }

        public bool Successed
        {
            get { return _successed; }
        }

        public IReleaseVersionInfo ReleaseVersionInfo
        {
            get { return _releaseVersionInfo; }
        }

        /// <summary>
        /// The final path after a successful rename, otherwise the temporary path.
        /// </summary>
        public string FilePath
        {
            get { return _filePath; }
        }

        public Exception Exception
        {
            get { return _exception; }
        }

        public bool Canceled
        {
            get { return _canceled; }
        }
    }
}
