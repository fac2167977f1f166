/*
 * Runs the state update tool over all bundles and storage, once per execution of the task.
 */
using System.Threading.Tasks;
using PelmeMex;
using ContentService.Service.Tools;

namespace ContentService.Service.Tasks
{
	class UpdateContentStateTask : ContentServiceTaskBase
	{
		protected override async Task ExecuteTask(PelmeMex service)
		{
			var tool = new UpdateStateTool(service.Data.All.Bundles, service.Data.All.Storage);
			await tool.RunAsync();			
		}
	}
}
