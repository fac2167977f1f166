/*
 * Contract for one attempt to send cached statistics; the shown implementation logs its own
 * errors.
 */
using System.Threading.Tasks;

namespace Client.AppServices.Portable.Interfaces
{
    public interface IStatisticsProcessor
    {
        Task TrySendStatistics();
    }
}
