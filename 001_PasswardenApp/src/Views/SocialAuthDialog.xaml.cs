/*
 * Dialog that hosts a WebView2 showing a social sign-in page at the given Uri. The constructor
 * points the browser profile at a WebView2 folder under the temp path. Opening the dialog
 * initializes the core with a shared environment and only then sets the Source. Once the core is
 * ready, a DOMContentLoaded handler is attached, and for Facebook pages it injects a script that
 * adjusts the page layout to fit the dialog.
 */
using System;
using System.Windows;
using Microsoft.Web.WebView2.Core;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;

namespace Passwarden.App.Views
{
    public partial class SocialAuthDialog
    {
        private readonly Uri source;
        private readonly bool isFacebook;
        
        public SocialAuthDialog(Uri source, bool isFacebook) : base(true)
        {
            this.source = source;
            this.isFacebook = isFacebook;
            InitializeComponent();
            
            // CreationProperties only take effect if set before the CoreWebView2 is created, which
            // happens later in ContentDialog_OnOpened.
            WebView.CreationProperties = new Microsoft.Web.WebView2.Wpf.CoreWebView2CreationProperties
            {
                UserDataFolder = $"{DeviceInfoProvider.TempFolderPath}\\WebView2\\"
            };
        }

        private void WebView_CoreWebView2InitializationCompleted(object sender, CoreWebView2InitializationCompletedEventArgs e)
        {
            // The handler is attached once, when the core is ready, and fires for each page the
            // view loads, including redirects during sign-in.
            WebView.CoreWebView2.DOMContentLoaded += CoreWebView2_DOMContentLoaded;
        }

        private async void CoreWebView2_DOMContentLoaded(object sender, CoreWebView2DOMContentLoadedEventArgs e)
        {
            // The script runs only for Facebook. It hides horizontal overflow, pads the header's
            // container and lets the footer size itself, skipping any element the page lacks.
            if (isFacebook)
            {
                await WebView.ExecuteScriptAsync(
                    @"(() => {
                            document.body.style.overflowX = 'hidden'
                        
                            const headerEl = document.getElementById('header_block')
                            if (headerEl && headerEl.parentNode) 
                                headerEl.parentNode.style.padding = '22px 0 26px'
                        
                            const footerEl = document.getElementById('pageFooter')
                            if (footerEl) 
                                footerEl.style.width = 'auto'
                        
                        })()"
                );
            }
        }

        private async void ContentDialog_OnOpened(object sender, RoutedEventArgs e)
        {
            // Source is set only after the core exists, so the first navigation uses
            // WebViewHelper.Environment rather than a default environment that setting Source
            // first would create.
            await WebView.EnsureCoreWebView2Async(WebViewHelper.Environment);
            
            WebView.Source = source;
        }
    }
}
