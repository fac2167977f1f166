/*
 * Declares one asynchronous query that returns a list of worker state records for downloads.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Portable.Core.Models;

namespace Client.DataProviders.Portable.Interfaces
{
    public interface IStateProvider
    {
        Task<List<WorkerStateInfo>> GetDownloadsInfo();
    }
}
