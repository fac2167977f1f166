/*
 * Drives a JavaScript pagination script in a web view by building command strings, sending them
 * through the evaluator and converting the returned value to a bool or int. Callbacks from the
 * script arrive as events on the columnizer object and are raised again as this class's own events
 * with new argument objects. Each public operation has a plain mode and a waiting mode. The
 * waiting mode subscribes a one-shot handler before evaluating, then races a TaskCompletionSource
 * against a 20-second delay, throws TimeoutException if the delay wins, and always unsubscribes in
 * a finally block.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Events;
using Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Interfaces;
using JetBrains.Annotations;

namespace Client.JavaScriptServices.Portable.WebJsContentBridges.Columnizer.Implementations
{
    /// <summary>
    /// Stateless apart from the three injected collaborators and the event subscriptions made in
    /// the constructor, so every call builds its command from scratch.
    /// </summary>
    internal class WebContentColumnizer : IWebContentColumnizer
    {
        #region Constants

        /// <summary>
        /// Used only as the evaluator timeout for the initialization script, which carries the
        /// loader's file contents as well as the columnize call.
        /// </summary>
        private const int LoadScriptsTimeout = 20000;
        /// <summary>
        /// Serves both as the evaluator timeout for short commands and as the wait for the
        /// JavaScript callback. A waiting call can therefore take up to about 40 seconds, 20000 ms
        /// for each stage, before it fails.
        /// </summary>
        private const int WaitJsCallbackTimeout = 20000;

        #endregion Constants



        #region Fields

        /// <summary>
        /// Runs every generated script, and its result's Result value is what the navigation
        /// methods convert.
        /// </summary>
        private readonly IWebJsEvalutor _evalutor;

        /// <summary>
        /// Source of the PageRequestCalled, PageChangedCalled and ColumnizedCalled callbacks, used
        /// both for forwarding and for the one-shot waits.
        /// </summary>
        private readonly IWebJsObjectColumnizer _webJsObject;

        /// <summary>
        /// Writes the script files into the initialization script ahead of the columnize call.
        /// </summary>
        private readonly IWebJsFileLoader _fileLoader;

        #endregion Fields



        #region Properties

        public string JsObjectName => "obbetroColumnizer";

        #endregion Properties



        #region Events

        public event EventHandler<WebColumnizerPageChangedEventArgs> PageRequest;
        public event EventHandler<WebColumnizerPageChangedEventArgs> PageChanged;
        public event EventHandler<WebColumnizerDoneEventArgs> Columnized;

        #endregion Events



        #region Constructors

        /// <summary>
        /// The attributes only annotate the parameters, and the constructor stores them without
        /// checking for null.
        /// </summary>
        public WebContentColumnizer([NotNull] IWebJsEvalutor evalutor, [NotNull] IWebJsObjectColumnizer webJsObject, [NotNull] IWebJsFileLoader fileLoader)
        {
            _evalutor = evalutor;
            _webJsObject = webJsObject;
            _fileLoader = fileLoader;

            // These forwarding subscriptions are not removed anywhere in this class, so they stay
            // for the object's lifetime. The temporary wait handlers are added alongside them, so
            // a single callback both completes a wait and raises the public event.
            webJsObject.PageRequestCalled += WebJsObject_PageRequestCalled;
            webJsObject.PageChangedCalled += WebJsObjectOnPageChangedCalled;
            webJsObject.ColumnizedCalled += WebJsObjectOnColumnizedCalled;
        }

        #endregion Constructors



        #region Methods

        /// <summary>
        /// Re-columnizes without an anchor. With waitForJsCallback set, the call completes only
        /// after the script reports Columnized, or it throws TimeoutException.
        /// </summary>
        public async Task ExecuteSetColumnsAsync(int columnsNumber, bool? autoResize = null, int? fontSize = null, bool waitForJsCallback = false)
        {
            if (waitForJsCallback)
            {
                await ExecuteSetColumnsAndWaitCallbackAsync(columnsNumber, autoResize, fontSize);
            }
            else
            {
                await ExecuteSetColumnsInternalAsync(columnsNumber, autoResize, fontSize);
            }            
        }

        /// <summary>
        /// Returns the script's answer converted to bool. In waiting mode, a true answer
        /// additionally waits for a page-changed or page-request callback.
        /// </summary>
        public async Task<bool> ExecuteGoToPrevPageAsync(bool waitForJsCallback = false)
        {
            return waitForJsCallback
                ? await ExecuteGoToPrevPageAndWaitCallbackAsync()
                : await ExecuteGoToPrevPageAsync();
        }

        public async Task<bool> ExecuteGoToNextPageAsync(bool waitForJsCallback = false)
        {
            return waitForJsCallback
                ? await ExecuteGoToNextPageAndWaitCallbackAsync()
                : await ExecuteGoToNextPageAsync();
        }

        /// <summary>
        /// The anchor is escaped and always sent as a quoted string, so a null anchor reaches the
        /// script as "".
        /// </summary>
        public async Task<bool> ExecuteGoToPageAsync(int pageNumber, string anchor, bool waitForJsCallback = false)
        {
            return waitForJsCallback
                ? await ExecuteGoToPageAndWaitCallbackAsync(pageNumber, anchor)
                : await ExecuteGoToPageAsync(pageNumber, anchor);
        }

        /// <summary>
        /// Returns the page shift reported by the script. In waiting mode, only a positive shift
        /// waits for a page-changed callback.
        /// </summary>
        public async Task<int> ExecuteGoToUserSelection(int startPosition, int length, bool waitForJsCallback = false)
        {
            return waitForJsCallback
                ? await ExecuteGoToUserSelectionAndWaitCallbackAsync(startPosition, length)
                : await ExecuteGoToUserSelectionAsync(startPosition, length);
        }

        /// <summary>
        /// Only startPosition is placed in the command. Convert.ToInt32 turns a null result into 0,
        /// which the waiting variant treats as "no move".
        /// </summary>
        private async Task<int> ExecuteGoToUserSelectionAsync(int startPosition, int length)
        {
            var jsCommand = new StringBuilder();

            jsCommand.Append($"pagination_GoToUserSelection({startPosition})");

            var result = await _evalutor.EvaluateJavaScriptAsync(jsCommand.ToString(), true, TimeSpan.FromMilliseconds(WaitJsCallbackTimeout));

            return Convert.ToInt32(result.Result);
        }

        /// <summary>
        /// The handler is attached before the command is evaluated, so a callback raised while the
        /// evaluation is still running is not lost.
        /// </summary>
        private async Task<int> ExecuteGoToUserSelectionAndWaitCallbackAsync(int startPosition, int length)
        {
            var taskSource = new TaskCompletionSource<bool>();

            EventHandler<WebJsObjectPageEventArgs> pageChangedHandler = null;

            // The handler detaches itself, and TrySetResult ignores repeats, so a second callback
            // arriving before detachment cannot throw.
            pageChangedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                taskSource.TrySetResult(true);
            };

            _webJsObject.PageChangedCalled += pageChangedHandler;

            try
            {
                var pageShift = await ExecuteGoToUserSelectionAsync(startPosition, length);

                // A shift of 0 or a negative shift returns at once, because no page-changed
                // callback is awaited in that case.
                if (pageShift > 0)
                {
                    // The losing Task.Delay is not cancelled. It simply runs out after the timeout
                    // with nothing observing it.
                    var task = await Task.WhenAny(Task.Delay(WaitJsCallbackTimeout), taskSource.Task);

                    if (task != taskSource.Task)
                    {
                        throw new TimeoutException("ExecuteGoToUserSelectionAndWaitCallbackAsync timeout");
                    }
                }

                return pageShift;
            }
            finally
            {
                // Covers the timeout, exception and no-wait paths, where the handler never ran.
                // Removing a handler that is already detached does nothing.
                _webJsObject.PageChangedCalled -= pageChangedHandler;
            }
        }

        public async Task ExecuteInitializationJsAsync(int columnsNumber, string goToElemenetId, bool? autoResize = null, int? fontSize = null, bool waitForJsCallback = false)
        {
            if (waitForJsCallback)
            {
                await ExecuteInitializationJsAndWaitCallbackAsync(columnsNumber, goToElemenetId, autoResize, fontSize);
            }
            else
            {
                await ExecuteInitializationJsAsync(columnsNumber, goToElemenetId, autoResize, fontSize);
            }
        }

        /// <summary>
        /// The file contents are written before the columnize call, so within one evaluated script
        /// the call runs after the loaded code.
        /// </summary>
        public async Task BuildInitializationJsAsync(StringWriter stringWriter, int columnsNumber, string goToElemenetId, bool? autoResize = null, int? fontSize = null)
        {
            await BuildInitilizationJsAsync(stringWriter);
            BuildSetColumnsJs(stringWriter, columnsNumber, goToElemenetId, autoResize, fontSize);
        }

        /// <summary>
        /// Virtual, so a subclass can intercept events forwarded from the script. The
        /// null-conditional skips raising when nobody subscribed.
        /// </summary>
        protected virtual void OnPageRequest(WebColumnizerPageChangedEventArgs e)
        {
            PageRequest?.Invoke(this, e);
        }

        protected virtual void OnPageChanged(WebColumnizerPageChangedEventArgs e)
        {
            PageChanged?.Invoke(this, e);
        }
        
        protected virtual void OnColumnized(WebColumnizerDoneEventArgs e)
        {
            Columnized?.Invoke(this, e);
        }

        /// <summary>
        /// Backslashes are doubled first, so the backslashes added for quotes are not doubled
        /// again. For example, a"b\c becomes a\"b\\c. A null value stays null, and string
        /// interpolation renders it as empty.
        /// </summary>
        private static string EscapeJsString(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }

        private async Task BuildInitilizationJsAsync(StringWriter stringWriter)
        {
            await _fileLoader.ReadFilesAsync(stringWriter);
        }

        /// <summary>
        /// The doubled braces emit a literal "{". For example, columns 2, anchor intro, autoResize
        /// true and fontSize 14 produce: pagination_Columnize({ columns: 2, url_anchor:"intro",
        /// auto_resize:true, font_size: 14});. Options that are null, and an anchor that is null or
        /// empty, are left out entirely.
        /// </summary>
        private void BuildSetColumnsJs(StringWriter stringWriter, int columnsNumber, string goToElemenetId, bool? autoResize = null, int? fontSize = null)
        {
            stringWriter.Write($"pagination_Columnize({{ columns: {columnsNumber}");

            if (!String.IsNullOrEmpty(goToElemenetId))
            {
                stringWriter.Write($", url_anchor:\"{EscapeJsString(goToElemenetId)}\"");
            }

            if (autoResize != null)
            {
                stringWriter.Write($", auto_resize:{(autoResize.Value ? "true" : "false")}");
            }

            if (fontSize != null)
            {
                stringWriter.Write($", font_size: {fontSize.Value}");
            }

            stringWriter.Write("});");
        }

        /// <summary>
        /// Unlike the navigation waits, this always waits for Columnized, whatever the evaluation
        /// returned.
        /// </summary>
        private async Task ExecuteInitializationJsAndWaitCallbackAsync(int columnsNumber, string goToElemenetId, bool? autoResize = null, int? fontSize = null)
        {
            var columnizedTaskSource = new TaskCompletionSource<bool>();

            EventHandler<WebJsObjectPageColumnizedEventArgs> handler = null;

            handler = (sender, args) =>
            {
                _webJsObject.ColumnizedCalled -= handler;
                columnizedTaskSource.TrySetResult(true);
            };

            _webJsObject.ColumnizedCalled += handler;

            try
            {
                await ExecuteInitializationJsAsync(columnsNumber, goToElemenetId, autoResize, fontSize);

                // Timing starts only after the initialization evaluation returns, so the 20-second
                // limit applies to the callback alone.
                var task = await Task.WhenAny(Task.Delay(WaitJsCallbackTimeout), columnizedTaskSource.Task);

                if (task != columnizedTaskSource.Task)
                {
                    throw new TimeoutException("ExecuteInitializationJsAndWaitCallbackAsync timeout");
                }
            }
            finally
            {
                _webJsObject.ColumnizedCalled -= handler;
            }
        }

        /// <summary>
        /// The evaluation result is not inspected. Completion is judged only by the evaluator call
        /// returning, or, in waiting mode, by the Columnized callback.
        /// </summary>
        private async Task ExecuteInitializationJsAsync(int columnsNumber, string goToElemenetId, bool? autoResize = null, int? fontSize = null)
        {
            var stringWriter = new StringWriter();
           
            await BuildInitializationJsAsync(stringWriter, columnsNumber, goToElemenetId, autoResize, fontSize);

            // Uses the longer-named load timeout, because this script includes every loaded file.
            var result = await _evalutor.EvaluateJavaScriptAsync(stringWriter.ToString(), true, TimeSpan.FromMilliseconds(LoadScriptsTimeout));
        }

        private async Task ExecuteSetColumnsAndWaitCallbackAsync(int columnsNumber, bool? autoResize = null, int? fontSize = null)
        {
            var columnizedTaskSource = new TaskCompletionSource<bool>();

            EventHandler<WebJsObjectPageColumnizedEventArgs> handler = null;

            handler = (sender, args) =>
            {
                _webJsObject.ColumnizedCalled -= handler;
                columnizedTaskSource.TrySetResult(true);
            };

            _webJsObject.ColumnizedCalled += handler;

            try
            {
                await ExecuteSetColumnsInternalAsync(columnsNumber, autoResize, fontSize);

                var task = await Task.WhenAny(Task.Delay(WaitJsCallbackTimeout), columnizedTaskSource.Task);

                if (task != columnizedTaskSource.Task)
                {
                    throw new TimeoutException("ExecuteSetColumnsAndWaitCallbackAsync timeout");
                }
            }
            finally
            {
                _webJsObject.ColumnizedCalled -= handler;
            }
            
        }

        /// <summary>
        /// Passes a null anchor, so re-columnizing never adds url_anchor to the command.
        /// </summary>
        private async Task ExecuteSetColumnsInternalAsync(int columnsNumber, bool? autoResize = null, int? fontSize = null)
        {
            var stringBuilder = new StringWriter();

            BuildSetColumnsJs(stringBuilder, columnsNumber, null, autoResize, fontSize);

            var result = await _evalutor.EvaluateJavaScriptAsync(stringBuilder.ToString(), true, TimeSpan.FromMilliseconds(WaitJsCallbackTimeout));
        }

        /// <summary>
        /// Completes on whichever of page-changed or page-request fires first. Both handlers detach
        /// both subscriptions, so the second callback no longer reaches the task source.
        /// </summary>
        private async Task<bool> ExecuteGoToPrevPageAndWaitCallbackAsync()
        {
            var taskSource = new TaskCompletionSource<bool>();

            EventHandler<WebJsObjectPageEventArgs> pageChangedHandler = null;
            EventHandler<WebJsObjectPageEventArgs> pageRequestedHandler = null;

            pageChangedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
                taskSource.TrySetResult(true);
            };

            pageRequestedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
                taskSource.TrySetResult(true);
            };

            _webJsObject.PageChangedCalled += pageChangedHandler;
            _webJsObject.PageRequestCalled += pageRequestedHandler;

            try
            {
                var result = await ExecuteGoToPrevPageAsync();

                // A false answer, including a null result that Convert.ToBoolean maps to false,
                // returns immediately without waiting for any callback.
                if (result)
                {
                    var task = await Task.WhenAny(Task.Delay(WaitJsCallbackTimeout), taskSource.Task);

                    if (task != taskSource.Task)
                    {
                        throw new TimeoutException("ExecuteGoToPrevPageAndWaitCallbackAsync timeout");
                    }
                }

                return result;
            }
            finally
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
            }
        }

        /// <summary>
        /// The command is a fixed string. The StringBuilder only produces that same text.
        /// </summary>
        private async Task<bool> ExecuteGoToPrevPageAsync()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("pagination_PrevPage()");

            var result = await _evalutor.EvaluateJavaScriptAsync(stringBuilder.ToString(), true, TimeSpan.FromMilliseconds(WaitJsCallbackTimeout));

            return Convert.ToBoolean(result.Result);
        }

        /// <summary>
        /// Same pattern as the previous-page wait. Either callback settles the task, and only a
        /// true script answer leads to waiting.
        /// </summary>
        private async Task<bool> ExecuteGoToNextPageAndWaitCallbackAsync()
        {
            var taskSource = new TaskCompletionSource<bool>();

            EventHandler<WebJsObjectPageEventArgs> pageChangedHandler = null;
            EventHandler<WebJsObjectPageEventArgs> pageRequestedHandler = null;

            pageChangedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
                taskSource.TrySetResult(true);
            };

            pageRequestedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
                taskSource.TrySetResult(true);
            };

            _webJsObject.PageChangedCalled += pageChangedHandler;
            _webJsObject.PageRequestCalled += pageRequestedHandler;

            try
            {
                var result = await ExecuteGoToNextPageAsync();

                if (result)
                {
                    var task = await Task.WhenAny(Task.Delay(WaitJsCallbackTimeout), taskSource.Task);

                    if (task != taskSource.Task)
                    {
                        throw new TimeoutException("ExecuteGoToNextPageAndWaitCallbackAsync timeout");
                    }

                }

                return result;
            }
            finally
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
            }

            
        }

        private async Task<bool> ExecuteGoToNextPageAsync()
        {
            var stringBuilder = new StringBuilder();

            stringBuilder.Append("pagination_NextPage()");

            var result = await _evalutor.EvaluateJavaScriptAsync(stringBuilder.ToString(), true, TimeSpan.FromMilliseconds(WaitJsCallbackTimeout));

            return Convert.ToBoolean(result.Result);
        }

        /// <summary>
        /// Waits on page-changed or page-request in the same way as the previous-page and next-page
        /// variants, and skips the wait when the script answers false.
        /// </summary>
        private async Task<bool> ExecuteGoToPageAndWaitCallbackAsync(int pageNumber, string anchor)
        {
            var taskSource = new TaskCompletionSource<bool>();

            EventHandler<WebJsObjectPageEventArgs> pageChangedHandler = null;
            EventHandler<WebJsObjectPageEventArgs> pageRequestedHandler = null;

            pageChangedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
                taskSource.TrySetResult(true);
            };

            pageRequestedHandler = (sender, args) =>
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
                taskSource.TrySetResult(true);
            };

            _webJsObject.PageChangedCalled += pageChangedHandler;
            _webJsObject.PageRequestCalled += pageRequestedHandler;

            try
            {
                var result = await ExecuteGoToPageAsync(pageNumber, anchor);

                if (result)
                {
                    var task = await Task.WhenAny(Task.Delay(WaitJsCallbackTimeout), taskSource.Task);

                    if (task != taskSource.Task)
                    {
                        throw new TimeoutException("ExecuteGoToPageAndWaitCallbackAsync timeout");
                    }
                }

                return result;
            }
            finally
            {
                _webJsObject.PageChangedCalled -= pageChangedHandler;
                _webJsObject.PageRequestCalled -= pageRequestedHandler;
            }
        }

        private async Task<bool> ExecuteGoToPageAsync(int pageNumber, string anchor)
        {
            var stringBuilder = new StringBuilder();

            // For example, pageNumber 3 with anchor null produces pagination_GoToPage(3, ""), and
            // anchor a"b produces pagination_GoToPage(3, "a\"b").
            stringBuilder.Append($"pagination_GoToPage({pageNumber}, \"{EscapeJsString(anchor)}\")");

            var result = await _evalutor.EvaluateJavaScriptAsync(stringBuilder.ToString(), true, TimeSpan.FromMilliseconds(WaitJsCallbackTimeout));

            return Convert.ToBoolean(result.Result);
        }

        /// <summary>
        /// Wraps only the page number from the script's arguments into a new object before raising
        /// PageRequest.
        /// </summary>
        private void WebJsObject_PageRequestCalled(object sender, WebJsObjectPageEventArgs e)
        {
            OnPageRequest(new WebColumnizerPageChangedEventArgs(e.PageNumber));
        }

        private void WebJsObjectOnPageChangedCalled(object sender, WebJsObjectPageEventArgs e)
        {
            OnPageChanged(new WebColumnizerPageChangedEventArgs(e.PageNumber));
        }

        /// <summary>
        /// Passes the page count and the IsBroken flag from the script straight through to
        /// Columnized subscribers.
        /// </summary>
        private void WebJsObjectOnColumnizedCalled(object sender, WebJsObjectPageColumnizedEventArgs e)
        {
            OnColumnized(new WebColumnizerDoneEventArgs(e.PageCount, e.IsBroken));
        }

        #endregion Methods
    }
}
