using System.Threading.Tasks;
using ContentService.Portable.Entities;
using Portable.Core.Models;

namespace ContentService.Service.Workers
{
    /// <summary>
    /// Stands for a file that is already complete at its target: nothing is downloaded, the state is
    /// Complete and the progress is the whole size.
    /// </summary>
    internal class CompletedWorker : DownloadWorkerBase
    {
        private readonly DownloadProgressInfo _progress;

        public CompletedWorker(string uri, string path, DownloadEntityInfo info, long size)
            : base(uri, path, info)
        {
            _progress = new DownloadProgressInfo { TotalBytes = size, ReceivedBytes = size, Percent = 100 };
        }

        public override async Task Start()
        {
            OnCompleteEventHandler(new DownloadWorkerEventArgs { Worker = this });
        }

        public override async Task Stop()
        {
        }

        public override async Task<DownloadProgressInfo> GetProgress()
        {
            return _progress;
        }

        public override async Task<DownloadState> GetState()
        {
            return DownloadState.Complete;
        }
    }
}
