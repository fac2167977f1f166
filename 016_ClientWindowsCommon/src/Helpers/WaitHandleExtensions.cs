/*
 * Wraps a WaitHandle in a Task through a one-shot thread pool wait. The task completes when the
 * handle is signaled and is cancelled when the timeout elapses. The registration is released once
 * the task finishes either way.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Windows.Common.Helpers
{
	public static class WaitHandleExtensions
	{
		public static Task AsTask(this WaitHandle handle) => handle.AsTask(Timeout.InfiniteTimeSpan);

		public static Task AsTask(this WaitHandle handle, TimeSpan timeout)
		{
			var tcs = new TaskCompletionSource<object>();

			RegisteredWaitHandle registeredHandle = null;

			var callback = new WaitOrTimerCallback((state, timedOut) =>
			{
				var localTcs = (TaskCompletionSource<object>) state;

				if (timedOut)
				{
					localTcs.TrySetCanceled();
				}
				else
				{
					localTcs.TrySetResult(null);
				}
			});

			// executeOnlyOnce true makes the callback run at most once.
			registeredHandle = ThreadPool.RegisterWaitForSingleObject(handle, callback, tcs, timeout, true);

			tcs.Task.ContinueWith((_, state) => ((RegisteredWaitHandle) state).Unregister(null), registeredHandle,
				TaskScheduler.Default);

			return tcs.Task;
		}
	}
}
