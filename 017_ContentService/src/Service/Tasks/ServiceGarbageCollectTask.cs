/*
 * Runs the service garbage collector once per task execution, under the base class's per-type
 * concurrency limit.
 */
using System.Threading.Tasks;
using PelmeMex;

namespace ContentService.Service.Tasks
{
	class ServiceGarbageCollectTask : ContentServiceTaskBase
	{
		protected override async Task ExecuteTask(PelmeMex service)
		{
			await ServiceGarbageCollector.Run();
		}
	}
}
