using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Windows;
using Client.Windows.Common.Services;
using Client.JavaScriptServices.Portable.WebContentProcessors;
using Client.JavaScriptServices.Portable.WebJsContentBridges;
using CefSharp;
using CefSharp.OffScreen;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace Client.Wpf.Services.WebBrowserManagerService
{
    using System.Linq;
	using Client.Windows.Common.DataProviders;

	internal class WebBrowserManagerService : IWebBrowserManagerService, IDisposable
    {
        private static int _initializedState;
        private static ICookieManager _cookieManager;


        public WebBrowserManagerService(IDataProviderService dataProviderService)
        {
            if (Interlocked.CompareExchange(ref _initializedState, 1, 0) == 0)
                Initialize(new DataProviderSchemeHandlerFactory(new DataProviderService2ResourceHandlerFactory(dataProviderService)));
        }

        public void SetGlobalCookies(Uri uri, string domain, string key, string value, DateTime expires)
        {
            if (_cookieManager == null)
                throw new InvalidOperationException("Cef is not initialized");

            _cookieManager.SetCookieAsync(uri.ToString(), new CefSharp.Cookie()
            {
                Domain = domain,
                Name = key,
                Value = value,
                Expires = expires
            });
        }

        public void RemoveCookie(Uri uri, string key)
        {
            if (_cookieManager == null)
                throw new InvalidOperationException("Cef is not initialized");

            _cookieManager.DeleteCookiesAsync(uri.ToString(), key);
        }

        public void RemoveAllCookies()
        {
            if (_cookieManager == null)
                throw new InvalidOperationException("Cef is not initialized");

            _cookieManager.DeleteCookiesAsync(null, null);
        }

        private static void Initialize(
            DataProviderSchemeHandlerFactory dataProviderSchemeHandlerFactory)
        {
            var appDataPath = App.LocalAppDataPath;

            var executableDir = App.ApplicationDirectoryPath;
			var flashPluginPath = Path.Combine(executableDir, "pepflashplayer.dll");

            const string logfileName = "web.log";
            const int debugPortNumber = 20482;

            var commonFlags = new Dictionary<string, string>
            {
                ["touch-events"] = "enabled",
                ["disable-gpu"] = "true",
                ["disable-web-security"] = "true",
                ["proxy-auto-detect"] = "1",
                ["disable-spell-checking"] = "1",
                ["ppapi-flash-path"] = flashPluginPath
            };

			// список протоколов, которые мы явно разрешаем использовать
	        string[] allowedProtocols = new[]
	        {
		        "rtkbundle",
		        "lordarel",
		        "epub",
	        };

	        
            var subprocessPath = Path.Combine(executableDir, "CefSharp.BrowserSubprocess.exe");

            var cachePath = Path.Combine(appDataPath, "Web");
            CefSharpSettings.WcfEnabled = true;
            var cSettings = new CefSettings()
            {
#if DEBUG
                RemoteDebuggingPort = debugPortNumber,
#endif
                LogSeverity = LogSeverity.Error,
                BrowserSubprocessPath = subprocessPath,
                LogFile = Path.Combine(appDataPath, logfileName),
                CachePath = Path.Combine(cachePath, "Cache"),
            };

            foreach (var commonFlag in commonFlags)
            {
                if (cSettings.CefCommandLineArgs.ContainsKey(commonFlag.Key))
                    cSettings.CefCommandLineArgs[commonFlag.Key] = commonFlag.Value;
                else
                    cSettings.CefCommandLineArgs.Add(commonFlag.Key, commonFlag.Value);
            }

			string cefWebCookieStorePath = Path.Combine(cachePath, "Cookies");

	        foreach (string protocol in allowedProtocols)
	        {
				cSettings.RegisterScheme(new CefCustomScheme
				{
					SchemeName = protocol,
					SchemeHandlerFactory = dataProviderSchemeHandlerFactory,
					IsStandard = false,
				});
	        }

	        Cef.OnContextInitialized = () =>
	        {
				var cookieManager = Cef.GetGlobalCookieManager();
				cookieManager.SetStoragePath(cefWebCookieStorePath, true);
				cookieManager.SetSupportedSchemes(new[] { "custom", "rtkbundle", "lordarel" });

				_cookieManager = cookieManager;
	        };

	        bool result = Cef.Initialize(cSettings, true, true);
            if (result == false)
            {
				throw new Exception("Unable to Initialize Cef");
            }
        }

        public void Dispose()
        {
            Cef.Shutdown();
        }

        public IWebOffScreenRender CreateOffScreenRender(Size outputSize, bool autoCreateBrowser)
        {
	        string cachePath = Path.Combine(App.LocalAppDataPath, "Web");
			cachePath = Path.Combine(cachePath, "Cache");
			return new WebOffScreenRenderer(cachePath, outputSize, autoCreateBrowser);
        }

        private class WebOffScreenRenderer : IWebOffScreenRender, IWebOffScreenBrowser, IWebJsEvalutor, IDisposable
        {
            private readonly ChromiumWebBrowser _browser;
            private bool _waitedForBrowserWarmup;
            private bool _created;
			private RequestContext _requestContext;

	        public WebOffScreenRenderer(string cachePath, Size outputSize, bool autoCreateBrowser)
            {
                var browserSettings = new BrowserSettings
                {
                    // Подгрузка и выполнение внешних скриптов
                    WebSecurity = CefState.Disabled,

                    // Разрешение использования URL схемы file:// для обращения к любым другим схемам
                    UniversalAccessFromFileUrls = CefState.Enabled,

                    // Разрешение использования URL схемы file:// для обращения к любым другим файлам c file://
                    FileAccessFromFileUrls = CefState.Enabled,
                    DefaultEncoding = "UTF-8",
                    WindowlessFrameRate = 1,
                };

                var requestContextSettings = new RequestContextSettings
                {
                    CachePath = cachePath,
                };

                _requestContext = new RequestContext(requestContextSettings);

                var sizeWidth = (int)outputSize.Width;
                var sizeHeight = (int)outputSize.Height;
                var size = new System.Drawing.Size(sizeWidth, sizeHeight);

                _browser = new ChromiumWebBrowser(string.Empty, browserSettings, _requestContext, autoCreateBrowser)
                {
                    Size = size
                };

                _browser.ConsoleMessage += BrowserConsoleMessage;
                _created = autoCreateBrowser;
            }

            private void BrowserConsoleMessage(object sender, ConsoleMessageEventArgs e)
            {
            }

            public void CreateBrowser()
            {
                _browser.CreateBrowser(IntPtr.Zero);
                _created = true;
            }

            public async Task LoadPageAsync(Uri uri, CancellationToken cancellationToken)
            {
                if (_created == false)
                {
                    CreateBrowser();
                }

                await LoadPageInernalAsync(uri, cancellationToken);
            }

            public async Task RegisterJsObjectAsync(string objectName, object objectJs)
            {
                _browser.RegisterJsObject(objectName, objectJs);
            }

            public async Task<WebJsEvaluateResult> EvaluateJavaScriptAsync(string script, bool throwError = true,
                TimeSpan? timeout = null)
            {
                var eRes = await EvaluateJavaScriptInternalAsync(script, throwError, timeout);
                var success = eRes.Success;
                var message = eRes.Message;
                var result = eRes.Result;

                if (!success && throwError)
                    throw new WebJsEvaluateJavaScriptException(message);

                return new WebJsEvaluateResult(success, message, result);
            }

            private async Task<JavascriptResponse> EvaluateJavaScriptInternalAsync(string script, bool throwError = false,
                TimeSpan? timeout = null)
            {
                try
                {
                    var evaluateJavaScriptResult = await _browser.EvaluateScriptAsync(script, timeout: timeout);
                    {
                        if (!evaluateJavaScriptResult.Success && throwError)
                            throw new WebJsEvaluateJavaScriptException(evaluateJavaScriptResult.Message);

                        return evaluateJavaScriptResult;
                    }
                }
                catch (Exception ex)
                {
                    if (throwError)
                        throw;

                    return new JavascriptResponse() { Success = false, Message = ex.Message, Result = null };
                }
            }

            public async Task PrintToPdfAsync(string outputPath, CancellationToken cancellationToken)
            {
                try
                {
                    await _browser.PrintToPdfAsync(outputPath);

                    //жду когда получится прочитать файл
					await WaitForReadFileAsync(outputPath, cancellationToken, 5000);
                }
                catch (TimeoutException)
                {
                    throw new IOException("Cannt export to file");
                }
            }

            #region Private Methods

            private async Task LoadPageInernalAsync(Uri uri, CancellationToken cancellationToken)
            {
                await WaitForInitilizedAsync(_browser);
                await LoadPageAsync(_browser, cancellationToken, uri.ToString());

                if (_waitedForBrowserWarmup == false)
                {
                    await Task.Delay(1000);
                    _waitedForBrowserWarmup = true;
                }
                
            }



			private async Task WaitForReadFileAsync(string outputPath, CancellationToken cancellationToken,
                int waitTimeMsec)
            {
                if (!File.Exists(outputPath))
                {
                    throw new FileNotFoundException("File not found", outputPath);
                }

                var startTime = DateTime.Now;

                var resultCompleted = false;
                while (!resultCompleted)
                {
                    if ((DateTime.Now - startTime).TotalMilliseconds > waitTimeMsec)
                    {
                        throw new TimeoutException();
                    }

                    cancellationToken.ThrowIfCancellationRequested();

                    var canReadFlag = false;

                    try
                    {
                        using (var fileStreamTest = File.Open(outputPath, FileMode.Open, FileAccess.Read))
                        {
                            if (fileStreamTest.CanRead == false)
                            {
                                canReadFlag = true;
                                throw new IOException("File stream cannt be read");
                            }
                            resultCompleted = true;
                        }
                    }
                    catch (IOException)
                    {
                        if (canReadFlag)
                            throw;

                        await Task.Delay(TimeSpan.FromMilliseconds(5));
                    }
                }
            }

            private static Task WaitForInitilizedAsync(ChromiumWebBrowser browser)
            {
                var tcs = new TaskCompletionSource<bool>();
                EventHandler onBrowserInitialized = null;
                onBrowserInitialized = (sender, args) =>
                {
                    browser.BrowserInitialized -= onBrowserInitialized;
                    tcs.TrySetResult(true);
                };
                browser.BrowserInitialized += onBrowserInitialized;
                if (browser.IsBrowserInitialized)
                {
                    browser.BrowserInitialized -= onBrowserInitialized;
                    tcs.TrySetResult(true);
                }

                return tcs.Task;
            }

            private static async Task LoadPageAsync(ChromiumWebBrowser browser, CancellationToken cancellationToken, string address = null)
            {
                var tcs = new TaskCompletionSource<bool>();
                var tcsMainFrame = new TaskCompletionSource<bool>();

                EventHandler<LoadingStateChangedEventArgs> loadingHandler = null;
                EventHandler<FrameLoadEndEventArgs> loadingHandler2 = null;
                loadingHandler2 = (sender, args) =>
                {
                    if (args.Frame.IsMain)
                    {
                        browser.FrameLoadEnd -= loadingHandler2;
                        tcsMainFrame.TrySetResult(true);
                    }
                };


                loadingHandler = (sender, args) =>
                {
                    //Wait for while page to finish loading not just the first frame
                    if (!args.IsLoading)
                    {
                        browser.LoadingStateChanged -= loadingHandler;
                        tcs.TrySetResult(true);
                    }
                };

                using (cancellationToken.Register(() =>
                {
                    //Без вот этого дает exception
                    browser.LoadingStateChanged -= loadingHandler;
                    browser.FrameLoadEnd -= loadingHandler2;
                    tcs.TrySetCanceled();
                    tcsMainFrame.TrySetCanceled();
                }))
                {
                    browser.FrameLoadEnd += loadingHandler2;
                    browser.LoadingStateChanged += loadingHandler;
                    if (!string.IsNullOrEmpty(address)) browser.Load(address);

                    await tcs.Task;

                    //если через 5 секунд после окончания загрузки главный фрейм ещё не пришел, то считаем его пришедшим
                    await Task.WhenAny(tcsMainFrame.Task, Task.Delay(5000));
                }
            }

            #endregion

            public void Dispose()
            {
                _browser.Dispose();
                _requestContext.Dispose();
            }
        }



        #region Private Classes        

        private class RemoveAllCookieVisitor : ICookieVisitor
        {
            public void Dispose()
            {
            }

            public bool Visit(CefSharp.Cookie cookie, int count, int total, ref bool deleteCookie)
            {
                deleteCookie = true;
                return true;
            }
        }
        

        private class DataProviderSchemeHandlerFactory : ISchemeHandlerFactory
        {
            private readonly IResourceHandlerFactory _resourceHandlerFactory;

            public DataProviderSchemeHandlerFactory(IResourceHandlerFactory resourceHandlerFactory)
            {
                _resourceHandlerFactory = resourceHandlerFactory;
            }

            public IResourceHandler Create(IBrowser browser, IFrame frame, string schemeName, IRequest request)
            {
                if (_resourceHandlerFactory.HasHandlers)
                {
                    return _resourceHandlerFactory.GetResourceHandler(browser as IWebBrowser, browser, frame, request);
                }
                throw new InvalidOperationException("No handlers");
            }
        }

        private class DataProviderService2ResourceHandlerFactory : IResourceHandlerFactory
        {
            private readonly IDataProviderService _dataProviderService;

            public DataProviderService2ResourceHandlerFactory(IDataProviderService dataProviderService)
            {
                _dataProviderService = dataProviderService;
            }


            public bool HasHandlers => true;

            public IResourceHandler GetResourceHandler(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request)
            {
                return GetResourceHandler(request);
            }

            public IResourceHandler GetResourceHandler(IRequest request)
            {
                var uri = new Uri(request.Url);

                var resourceProvider = _dataProviderService.GetProviderForResource(uri);
                return new ResourceDataProvider2ResourceHandler(resourceProvider);
            }

            private class ResourceDataProvider2ResourceHandler : IResourceHandler
            {
                private ResourceResult _processResourceResult;
                private readonly IResourceDataProvider _resourceDataProvider;

                private Uri _requestUri;

                public ResourceDataProvider2ResourceHandler(IResourceDataProvider resourceDataProvider)
                {
                    _resourceDataProvider = resourceDataProvider;
                }

                public bool ProcessRequestAsync(IRequest request, ICallback callback)
                {
                    var uri = new Uri(request.Url);
                    _requestUri = uri;

                    Task<ResourceResult> resourceTask;
                    if (request.Headers.AllKeys.Contains("Range"))
                    {
                        string rangeString = request.Headers["Range"];
                        Match rangeMatch = RangeHeaderRegex.Match(rangeString);

                        string fromValueString = rangeMatch.Groups["from"].ToString();
                        string toValueString = rangeMatch.Groups["to"].ToString();

                        int fromIdx = -1;
                        int toIdx = -1;

                        if (!int.TryParse(fromValueString, out fromIdx))
                        {
                            fromIdx = -1;
                        }

                        if (!int.TryParse(toValueString, out toIdx))
                        {
                            toIdx = -1;
                        }

                        resourceTask = _resourceDataProvider.GetResourceStreamRange(uri, fromIdx, toIdx);
                    }
                    else
                    {
                        resourceTask = _resourceDataProvider.GetResourceStream(uri);
                    }

                    resourceTask.ContinueWith(t =>
                    {
                        _processResourceResult = t.Result;

                        using (callback)
                        {
                            callback.Continue();
                        }
                    });

                    return true;
                }

                public Stream GetResponse(IResponse response, out long responseLength, out string redirectUrl)
                {
                    var resourceResult = _processResourceResult;

                    switch (resourceResult.Status)
                    {
                        case ResourceResultStatus.OK:
                            {
                                var stream = resourceResult.DataStream;
                                if (stream == null)
                                {
                                    redirectUrl = null;
                                    responseLength = 0L;
                                    return null;
                                }
                                string contentLength;
                                string mimeType;
                                WebHeaderCollection webHeaderCollection;

                                responseLength = stream.CanSeek
                                    ? (int)stream.Length
                                    : (resourceResult.Properties.ContainsKey("size")
                                        ? int.Parse(resourceResult.Properties["size"].ToString())
                                        : 0L);
                                
                                webHeaderCollection = resourceResult.Properties.ContainsKey("headers")
                                    ? (WebHeaderCollection)resourceResult.Properties["headers"]
                                    : new WebHeaderCollection();
                                contentLength = resourceResult.Properties.ContainsKey("size") ? resourceResult.Properties["size"].ToString() : responseLength.ToString();

                                webHeaderCollection.Add("Content-Length", contentLength);

                                response.ResponseHeaders = webHeaderCollection;

                                if (resourceResult.Properties.ContainsKey("Content-Range"))
                                {
                                    var contentRange   = resourceResult.Properties["Content-Range"].ToString();
                                    response.ResponseHeaders.Add("Content-Range", contentRange);
                                

                                    response.StatusCode = (int) HttpStatusCode.PartialContent;
                                }

                                mimeType = resourceResult.Properties.ContainsKey("type") ? (string)resourceResult.Properties["type"] : "application/octet-stream";

                                var sourceStream = stream;
                                ApplyModifications(mimeType, ref stream);
                                if (!ReferenceEquals(stream, sourceStream))
                                {
                                    responseLength = stream.Length;
                                    response.ResponseHeaders.Set("Content-Length", responseLength.ToString());
                                }

                                if (mimeType == "video/x-mpeg")
                                    mimeType = "video/mp4";
                                response.MimeType = mimeType;

                                


                                redirectUrl = null;
                                return stream;
                            }
                        case ResourceResultStatus.Redirected:
                            {
                                responseLength = 0L;
                                response.StatusCode = (int)HttpStatusCode.Redirect;
                                redirectUrl = resourceResult.Address;
                                return null;
                            }
                        default:
                            {
                                redirectUrl = null;
                                responseLength = 0L;
                                return null;
                                }
                    }
                }

	            private static readonly Regex AudioTypeRegex = new Regex(@"type=['""]audio/mpeg['""]");
				private static readonly Regex RangeHeaderRegex = new Regex(@"bytes=(?<from>\d*)-(?<to>\d*)");

				private void ApplyModifications(string type, ref Stream origStream)
                {
                    if (origStream == null)
                    {
                        return;
                    }

                    // для некоторых типов необходимо вмешательство
                    if (type.StartsWith("text/html"))
                    {
                        // мы не можем использовать перемещающийся поток данных, попробуем поработать в памяти
                        using (var ms = new MemoryStream())
                        {
                            origStream.CopyTo(ms);
                            var bytes = ms.ToArray();

                            // стрим с данными надо гдето закрыть :)
                            string content = Encoding.GetEncoding("iso-8859-1").GetString(bytes);

                            // убираем у тегов audio атрибут type="audio/mpeg"
                            content = AudioTypeRegex.Replace(content, "");


                            origStream.Close();


                            origStream = new MemoryStream(Encoding.GetEncoding("iso-8859-1").GetBytes(content))
                            {
                                Position = 0
                            };
                        }
                        
                    }
                }
            }
        }
        #endregion
    }
}
