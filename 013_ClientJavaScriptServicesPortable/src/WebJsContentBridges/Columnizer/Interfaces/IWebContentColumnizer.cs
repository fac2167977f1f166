/*
 * Defines the host side of columnizing web content in the page. It builds or runs the
 * initialization script with column count, target element, auto-resize and font size, then changes
 * columns or moves between pages. Most calls can wait for the script's callback, and page
 * requests, page changes and completion come back as events.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces
{
	public interface IWebContentColumnizer : IWebContentProcessor
	{
		event EventHandler<WebColumnizerPageChangedEventArgs> PageRequest;
		event EventHandler<WebColumnizerPageChangedEventArgs> PageChanged;
		event EventHandler<WebColumnizerDoneEventArgs> Columnized;

		Task BuildInitializationJsAsync(StringWriter stringWriter, int columnsNumber, string goToElemenetId,
			bool? autoResize, int?fontSize);

		Task ExecuteInitializationJsAsync(int columnsNumber, string goToElemenetId, bool? autoResize, int? fontSize,
			bool waitForJsCallback);

		Task ExecuteSetColumnsAsync(int columnsNumber, bool? autoResize, int? fontSize, bool waitForJsCallback);
		Task<bool> ExecuteGoToPrevPageAsync(bool waitForJsCallback);
		Task<bool> ExecuteGoToNextPageAsync(bool waitForJsCallback);
		Task<bool> ExecuteGoToPageAsync(int pageNumber, string anchor, bool waitForJsCallback);
		Task<int> ExecuteGoToUserSelection(int startPosition, int length, bool waitForJsCallback);
	}
}
