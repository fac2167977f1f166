/*
 * Contract for starting and stopping usage tracking of one URI-addressed item with its title.
 */
using System.Threading.Tasks;

namespace Client.AppServices.Portable.Interfaces
{
	public interface IContentUsageTracker
	{
		Task StartAsync(string uri, string title);

        Task StopAsync();
    }
}
