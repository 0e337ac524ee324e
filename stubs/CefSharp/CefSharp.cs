// Stand-in for the Chromium-based browser library: the request-handler interfaces and enums the
// app's handler implements, and the Reload extension methods. No browser engine is behind them.
using System;
using System.Security.Cryptography.X509Certificates;

namespace CefSharp
{
    public interface IWebBrowser
    {
        /// <summary>
        /// Null until the browser is initialized.
        /// </summary>
        IBrowser GetBrowser();
    }

    public interface IBrowser
    {
        void Reload(bool ignoreCache);
    }

    public interface IFrame
    {
    }

    public interface IRequest
    {
        string Url { get; }
    }

    public interface IDialogHandler
    {
    }

    public interface IResourceRequestHandler
    {
    }

    public interface ISslInfo
    {
    }

    public interface IAuthCallback : IDisposable
    {
    }

    public interface IRequestCallback : IDisposable
    {
    }

    public interface ISelectClientCertificateCallback : IDisposable
    {
    }

    // The app reads no member of these three enums; they only appear in the handler's signatures.
    public enum WindowOpenDisposition
    {
    }

    public enum CefErrorCode
    {
    }

    public enum CefTerminationStatus
    {
    }

    public interface IRequestHandler
    {
        /// <summary>
        /// Returns true to cancel the navigation.
        /// </summary>
        bool OnBeforeBrowse(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool userGesture, bool isRedirect);
        bool OnOpenUrlFromTab(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, string targetUrl, WindowOpenDisposition targetDisposition, bool userGesture);
        IResourceRequestHandler GetResourceRequestHandler(IWebBrowser chromiumWebBrowser, IBrowser browser, IFrame frame, IRequest request, bool isNavigation, bool isDownload, string requestInitiator, ref bool disableDefaultHandling);
        bool GetAuthCredentials(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, bool isProxy, string host, int port, string realm, string scheme, IAuthCallback callback);
        bool OnQuotaRequest(IWebBrowser chromiumWebBrowser, IBrowser browser, string originUrl, long newSize, IRequestCallback callback);
        bool OnCertificateError(IWebBrowser chromiumWebBrowser, IBrowser browser, CefErrorCode errorCode, string requestUrl, ISslInfo sslInfo, IRequestCallback callback);
        bool OnSelectClientCertificate(IWebBrowser chromiumWebBrowser, IBrowser browser, bool isProxy, string host, int port, X509Certificate2Collection certificates, ISelectClientCertificateCallback callback);
        void OnPluginCrashed(IWebBrowser chromiumWebBrowser, IBrowser browser, string pluginPath);
        void OnRenderViewReady(IWebBrowser chromiumWebBrowser, IBrowser browser);
        void OnRenderProcessTerminated(IWebBrowser chromiumWebBrowser, IBrowser browser, CefTerminationStatus status);
        void OnDocumentAvailableInMainFrame(IWebBrowser chromiumWebBrowser, IBrowser browser);
    }

    public static class WebBrowserExtensions
    {
        public static void Reload(this IWebBrowser browser, bool ignoreCache = false)
        {
            browser.GetBrowser()?.Reload(ignoreCache);
        }
    }
}
