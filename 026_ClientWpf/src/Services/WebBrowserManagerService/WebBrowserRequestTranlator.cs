/*
 * Serves as a CefSharp request handler that lets subscribers decide whether each navigation
 * proceeds, supplies proxy credentials and reports render-process terminations. OnBeforeBrowse
 * builds a RequestProcessEventArgs with CanBrowse set to false. It passes the args to
 * RequestProcess subscribers one at a time until one marks them handled, and the page loads only
 * if CanBrowse ends up true. Services are resolved from the MvvmCross container on first use. Most
 * other callbacks are empty or return fixed values.
 */
using System;
using System.ComponentModel;
using CefSharp;
using Client.Windows.Common.Services;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;

namespace Client.Wpf.Services.WebBrowserManagerService
{
	// Перехватчик событий и запросов загрузки WEB-страниц
	public class WebBrowserRequestTranslator : IRequestHandler
	{
		private IContentClientService _contentClientService;
		private IConnectionTestService _connectionTestService;

		public event RequestProcessEventHandler RequestProcess;
		public event EventHandler RenderProcessTerminated;

		protected IContentClientService ContentClientService
		{
			get
			{
				// Resolved from the Mvx container on first access, then reused from the field.
				return _contentClientService ??
						(_contentClientService = Mvx.Resolve<IContentClientService>());
			}
		}

		protected IConnectionTestService ConnectionTestService
		{
			get
			{
				return _connectionTestService ??
					   (_connectionTestService = Mvx.Resolve<IConnectionTestService>());
			}
		}





		public bool OnBeforeBrowse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
			bool isRedirect)
		{
			string url = request.Url;

			// если вернуть true, то загрузка страницы будет прервана
			return !CanBrowse(browserControl, url);
		}

		public bool OnOpenUrlFromTab(IWebBrowser browserControl, IBrowser browser, IFrame frame, string targetUrl,
			WindowOpenDisposition targetDisposition, bool userGesture)
		{
			return false;
		}

		public bool OnCertificateError(IWebBrowser browserControl, IBrowser browser, CefErrorCode errorCode,
			string requestUrl,
			ISslInfo sslInfo, IRequestCallback callback)
		{
			return false;
		}

		public void OnPluginCrashed(IWebBrowser browserControl, IBrowser browser, string pluginPath)
		{
		}

		public CefReturnValue OnBeforeResourceLoad(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
			IRequestCallback callback)
		{
			// Approves the request at once, and returning Continue lets the resource load proceed.
			callback.Continue(true);
			return CefReturnValue.Continue;
		}

		public bool GetAuthCredentials(IWebBrowser browserControl, IBrowser browser, IFrame frame, bool isProxy, string host,
			int port, string realm, string scheme, IAuthCallback callback)
		{
			// Credentials are offered only for proxy challenges, and only when both login and
			// password are non-empty. Returning false otherwise cancels the authentication
			// request.
			if (isProxy)
			{
				IConnectionTestService connectionTestService = ConnectionTestService;
				if (!string.IsNullOrEmpty(connectionTestService.ProxyLogin) &&
					!string.IsNullOrEmpty(connectionTestService.ProxyPassword))
				{
					string proxyLogin = connectionTestService.ProxyLogin;
					string proxyPassword = connectionTestService.ProxyPassword;
					callback.Continue(proxyLogin, proxyPassword);

					return true;
				}
			}

			return false;
		}

		public virtual void OnRenderProcessTerminated(IWebBrowser browserControl, IBrowser browser,
			CefTerminationStatus status)
		{
			// Forwards to the virtual parameterless overload, which raises
			// RenderProcessTerminated; the termination status is not passed on.
			OnRenderProcessTerminated();
		}

		public bool OnQuotaRequest(IWebBrowser browserControl, IBrowser browser, string originUrl, long newSize,
			IRequestCallback callback)
		{
			// Grants every storage quota request, whatever newSize is.
			callback.Continue(true);
			return true;
		}

		public void OnResourceRedirect(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
			ref string newUrl)
		{
		}

		public bool OnProtocolExecution(IWebBrowser browserControl, IBrowser browser, string url)
		{
			return true;
		}

		public void OnRenderViewReady(IWebBrowser browserControl, IBrowser browser)
		{
		}

		public bool OnResourceResponse(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
			IResponse response)
		{
			return false;
		}

		public void OnResourceLoadComplete(IWebBrowser browserControl, IBrowser browser, IFrame frame, IRequest request,
			IResponse response, UrlRequestStatus status,
			long receivedContentLength)
		{
		}

		//***** виртуальные методы ************

		protected virtual bool CanBrowse(IWebBrowser browserControl, string url)
		{
			// Starts with Handled false and CanBrowse false. With no subscribers, or none that set
			// CanBrowse, every navigation is cancelled.
			var args = new RequestProcessEventArgs(url, false, false);
			OnRequestProcess(args);
			return args.CanBrowse;
		}


		protected virtual void OnRequestProcess(RequestProcessEventArgs e)
		{
			var eventHandler = RequestProcess;
			// Handlers run in subscription order and stop as soon as one sets Handled. For
			// example, with handlers A then B, if A sets Handled, B never sees the URL.
			if (eventHandler != null)
				foreach (RequestProcessEventHandler handler in eventHandler.GetInvocationList())
				{
					handler(this, e);
					if (e.Handled)
						break;
				}
		}

		protected virtual void OnRenderProcessTerminated()
		{
			var eventHandler = RenderProcessTerminated;
			if (eventHandler != null)
				eventHandler(this, EventArgs.Empty);
		}
	}

	public class RequestProcessEventArgs : HandledEventArgs
	{
		/// <summary>
		/// defaultHandledValue seeds HandledEventArgs.Handled. Url is fixed after construction,
		/// while CanBrowse stays writable for handlers.
		/// </summary>
		public RequestProcessEventArgs(string url, bool defaultHandledValue, bool defaultCanBrowse)
			: base(defaultHandledValue)
		{
			Url = url;
			CanBrowse = defaultCanBrowse;
		}

		public string Url { get; private set; }

		public bool CanBrowse { get; set; }
	}

}
