/*
 * Runs a sign-in in a WebView2 dialog and returns how it ended. It first makes sure the WebView2
 * runtime exists and offers an install dialog if it does not. It then shows the request page and
 * clears cookies once the core is ready. It watches navigations for one whose URL starts with the
 * callback URI; on a match it keeps that full URL and closes the dialog. The dialog's outcome is
 * mapped to Success or Canceled.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Passwarden.App.AppServices;
using Passwarden.App.Views;

namespace Passwarden.App.Helpers
{
    public class WebAuthenticationBroker
    {
        public static async Task<WebAuthenticationResult> AuthenticateAsync(Uri requestUri, Uri callbackUri, bool isFacebook = false)
        {
            if (!WebViewHelper.DefineWebView2RuntimeExist())
            {
                var installRuntime = new InstallWebView2Dialog();
                await installRuntime.ShowAsync();
                // Declining the install ends the flow as Canceled with empty data.
                if (installRuntime.DialogResult == false)
                {
                    return new WebAuthenticationResult(string.Empty, 0, WebAuthenticationStatus.Canceled);
                }
                installRuntime = null;
            }

            var webViewWindow = new SocialAuthDialog(requestUri, isFacebook);
            var responseData = "";
            uint responseErrorDetail = 0;
            var responseStatus = WebAuthenticationStatus.Success;

            // Subscribed before ShowAsync so the handler is in place when initialization completes
            // during display.
            webViewWindow.WebView.CoreWebView2InitializationCompleted += (a, _) =>
            {
                // Clearing all cookies makes each sign-in start without an earlier session.
                webViewWindow.WebView.CoreWebView2.CookieManager.DeleteAllCookies();
                webViewWindow.WebView.NavigationStarting += (s, e) =>
                {
                    // A plain prefix match on the string forms, so any query or fragment after the
                    // callback URI still matches.
                    if (e.Uri?.ToString()?.StartsWith(callbackUri.ToString()) == true)
                    {
                        // The full callback URL, including any query or fragment, becomes the
                        // result's response data.
                        responseData = e.Uri?.ToString();
                        webViewWindow.ResultObject = new NullableBoolResultObject
                        {
                            Result = true
                        };
                        webViewWindow.WebView.Dispose();
                        webViewWindow.Close();
                        return;
                    }
                };
            };
            await webViewWindow.ShowAsync();

            // If the dialog closes without a result, DialogResult is null and the outcome is
            // Canceled. The error detail stays 0 in every case.
            if (webViewWindow?.DialogResult != null)
            {
                responseStatus = webViewWindow.ResultObject.Result.Value ? WebAuthenticationStatus.Success : WebAuthenticationStatus.Canceled;
            }
            else
            {
                responseStatus = WebAuthenticationStatus.Canceled;
            }

            return new WebAuthenticationResult(responseData, responseErrorDetail, responseStatus);
        }
    }
}
