using System.Threading.Tasks;
using PelmeMex;

namespace ContentService.Service.Tasks
{
	class RemoveUnusedResourcesTask : ContentServiceTaskBase
	{
		/// <summary>
		/// Does nothing; the run still occupies the per-type semaphore.
		/// </summary>
		protected override async Task ExecuteTask(PelmeMex service)
		{
		}
	}
}
