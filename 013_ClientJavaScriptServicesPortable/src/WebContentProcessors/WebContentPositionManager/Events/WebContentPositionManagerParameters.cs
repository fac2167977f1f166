/*
 * Holds the URIs to process, a browser auto-dispose flag and a synchronization context for one
 * run.
 */
using System;
using System.Threading;

namespace Client.JavaScriptServices.Portable.WebContentProcessors.WebContentPositionManager.Events
{
	public struct WebContentPositionManagerParameters
	{
		public Uri[] Uries;
		public bool AutoDisposeBrowser;
		public SynchronizationContext SynchronizationContext;
	}
}
