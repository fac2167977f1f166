/*
 * Runs a subclass's task body with at most one concurrent run per concrete task type. Execute
 * lazily creates a single-slot semaphore per type under a lock and waits up to one second for it.
 * If the slot is busy, the run is skipped and a metric is recorded. Exceptions from the body are
 * counted and logged, not rethrown, and the slot is released in finally.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using PelmeMex;
using ContentService.AppMetrics;
using ContentService.Service.Logger;

namespace ContentService.Service.Tasks
{
	internal abstract class ContentServiceTaskBase
	{
		private static TimeSpan RunTimeout = TimeSpan.FromSeconds(1);
		private static object locker = new object();
		
		private static Dictionary<Type, SemaphoreSlim> ToolSemaphore = new Dictionary<Type, SemaphoreSlim>();

		public ContentServiceTaskBase()
		{
			Id = Guid.NewGuid();
		}

		protected abstract Task ExecuteTask(PelmeMex service);

		public Guid Id { get; private set; }

		public async Task Execute(PelmeMex service)
		{
			var taskType = GetType ();
			lock (locker) 
			{
				if (!ToolSemaphore.ContainsKey (taskType)) 
				{
					ToolSemaphore [taskType] = new SemaphoreSlim (1);
				}
			}
			var semaphore = ToolSemaphore [taskType];
			// Wait blocks the calling thread synchronously for up to the timeout.
			if (!semaphore.Wait (RunTimeout)) {
				MetricsAggregator.Increment("internal: Task Concurrency fail");
				return;
			}
			try
			{
				await ExecuteTask(service);
			}
			catch (Exception ex)
			{
				MetricsAggregator.Increment(ex);
				ServiceLog.Debug("Task {0} failure: {1}", GetType(), ex.Message);
			}
			finally
			{
				semaphore.Release ();
			}
		}
	}
}
