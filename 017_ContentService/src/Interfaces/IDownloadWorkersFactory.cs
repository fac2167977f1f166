/*
 * Builds download workers for a stored file, either a full worker or an indication-only one.
 */
using System.Threading.Tasks;
using ContentService.Portable.Entities;
using ContentService.Service.Workers;

namespace ContentService.Interfaces
{
    internal interface IDownloadWorkersFactory
    {
        Task<IDownloadWorker> CreateWorkerFor(StorageFileItem file);
        Task<IDownloadWorker> CreateIndicationOnlyWorker(StorageFileItem file);
    }
}
