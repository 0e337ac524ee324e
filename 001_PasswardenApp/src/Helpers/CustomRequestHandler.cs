/*
 * Hosts a CefSharp request handler that lets an embedded browser make its first two navigations
 * normally and cancels every later one. When a cancelled navigation's URL starts with passwarden:,
 * the handler raises OnNavigatedAsync with that URL. Each interface member is implemented
 * explicitly and forwards to a protected virtual method of the same name, so a subclass changes
 * one behaviour by overriding that method. The other hooks keep default handling or refuse the
 * request: they return false or null, and the callbacks for credential, quota, certificate and
 * client-certificate requests are disposed without being continued.
 */
using CefSharp;
using System;
using System.Security.Cryptography.X509Certificates;
using System.Windows.Controls;

namespace Passwarden.App.Helpers
{
	public class CustomRequestHandler : IRequestHandler
	{
		/// <summary>
		/// Raised only for navigations after the first two, and only when the URL starts with
		/// passwarden:. Handlers run synchronously inside OnBeforeBrowse, on whatever thread
		/// CefSharp uses for that call.
		/// </summary>
		public event Action<string> OnNavigatedAsync;
		/// <summary>
		/// Counts the navigations let through so far. It rises from 0 to 2 and then never changes
		/// for the life of the handler.
		/// </summary>
		private int initNavigation;

		bool IRequestHandler.OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
		{
			return this.OnBeforeBrowse(chromiumWebBrowser, browser, frame, request, userGesture, isRedirect);
		}

		protected virtual bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect)
		{
			// With initNavigation at 0 and then 1, the first two calls increment it and return
			// false so CEF continues. From the third call on, this branch is skipped.
			if (initNavigation < 2)
			{
				initNavigation++;
				return false;
			}
			// The StartsWith comparison is case-sensitive, so a URL beginning PASSWARDEN: is not
			// reported.
			if (request.Url.StartsWith("passwarden:"))
			{
				OnNavigatedAsync?.Invoke(request.Url.ToString());
			}

			// Every navigation after the first two is cancelled, whether or not it was reported,
			// so the browser stays on what it had already loaded.
			return true;
		}

		bool IRequestHandler.OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
		{
			return this.OnOpenUrlFromTab(chromiumWebBrowser, browser, frame, targetUrl, targetDisposition, userGesture);
		}
		protected virtual bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture)
		{
			// Returning false lets CEF open the URL normally instead of cancelling it.
			return false;
		}

		IResourceRequestHandler IRequestHandler.GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
		{
			return this.GetResourceRequestHandler(chromiumWebBrowser, browser, frame, request, isNavigation, isDownload, requestInitiator, ref disableDefaultHandling);
		}

		protected virtual IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling)
		{
			// Null means no custom resource handler, so CEF processes every resource request with
			// its default handling.
			return null;
		}

		bool IRequestHandler.GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
		{
			return this.GetAuthCredentials(chromiumWebBrowser, browser, originUrl, isProxy, host, port, realm, scheme, callback);
		}

		protected virtual bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback)
		{
			// Disposing the callback without continuing it, then returning false, cancels the
			// authentication request immediately.
			callback.Dispose();
			return false;
		}

		bool IRequestHandler.OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
		{
			return this.OnQuotaRequest(chromiumWebBrowser, browser, originUrl, newSize, callback);
		}

		protected virtual bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback)
		{
			// Returning false cancels the quota request at once. The callback is disposed because
			// it will never be continued.
			callback.Dispose();
			return false;
		}

		bool IRequestHandler.OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
		{
			return this.OnCertificateError(chromiumWebBrowser, browser, errorCode, requestUrl, sslInfo, callback);
		}

		protected virtual bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback)
		{
			// Returning false cancels the request that hit the certificate error rather than
			// continuing it.
			callback.Dispose();
			return false;
		}

		bool IRequestHandler.OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
		{
			return this.OnSelectClientCertificate(chromiumWebBrowser, browser, isProxy, host, port, certificates, callback);
		}

		protected virtual bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback)
		{
			// Returning false leaves client-certificate selection to CEF's default behaviour. The
			// callback is disposed unused.
			callback.Dispose();
			return false;
		}

		void IRequestHandler.OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath)
		{
			this.OnPluginCrashed(chromiumWebBrowser, browser, pluginPath);
		}

		/// <summary>
		/// This hook and the lifecycle hooks below are empty so subclasses can override them. The
		/// base class takes no action.
		/// </summary>
		protected virtual void OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath)
		{
		}

		void IRequestHandler.OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
			this.OnRenderViewReady(chromiumWebBrowser, browser);
		}

		protected virtual void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
		}

		void IRequestHandler.OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
		{
			this.OnRenderProcessTerminated(chromiumWebBrowser, browser, status);
		}

		protected virtual void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status)
		{
		}

		void IRequestHandler.OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
			this.OnDocumentAvailableInMainFrame(chromiumWebBrowser, browser);
		}

		protected virtual void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser)
		{
		}
	}
}
