/*
 * Defines the object that page script calls back into, which turns page requests, page changes and
 * columnization results into .NET events.
 */
using System;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces
{
	public interface IWebJsObjectColumnizer
	{
		event EventHandler<WebJsObjectPageColumnizedEventArgs> ColumnizedCalled;
		event EventHandler<WebJsObjectPageEventArgs> PageRequestCalled;
		event EventHandler<WebJsObjectPageEventArgs> PageChangedCalled;

		void RequestPage(int pageNumber);

		void Columnized(int pageCount, bool isBroken);
		void PageChanged(int pageNumber);
	}
}
