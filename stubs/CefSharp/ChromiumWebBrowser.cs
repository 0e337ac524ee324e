// Stand-in for the Chromium-based browser control: a plain WPF control with the members the app
// uses and nothing rendered. It becomes initialized once loaded, and each navigation (setting
// Address, or Reload) goes through the request handler, which may cancel it.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace CefSharp.Wpf
{
    public class ChromiumWebBrowser : Control, IWebBrowser
    {
        private static readonly DependencyPropertyKey IsBrowserInitializedPropertyKey =
            DependencyProperty.RegisterReadOnly(nameof(IsBrowserInitialized), typeof(bool), typeof(ChromiumWebBrowser),
                new PropertyMetadata(false, (d, e) => ((ChromiumWebBrowser)d).IsBrowserInitializedChanged?.Invoke(d, e)));

        public static readonly DependencyProperty IsBrowserInitializedProperty = IsBrowserInitializedPropertyKey.DependencyProperty;

        public static readonly DependencyProperty AddressProperty =
            DependencyProperty.Register(nameof(Address), typeof(string), typeof(ChromiumWebBrowser),
                new PropertyMetadata(null, (d, e) => ((ChromiumWebBrowser)d).Navigate()));

        private readonly Browser browser;

        public ChromiumWebBrowser()
        {
            browser = new Browser(this);
            // Like a real browser, it is ready only after the control's own Loaded handlers ran.
            Loaded += (sender, e) => Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(() =>
            {
                if (!IsDisposed)
                {
                    SetValue(IsBrowserInitializedPropertyKey, true);
                }
            }));
        }

        public event DependencyPropertyChangedEventHandler IsBrowserInitializedChanged;

        public bool IsBrowserInitialized
        {
            get { return (bool)GetValue(IsBrowserInitializedProperty); }
        }

        public string Address
        {
            get { return (string)GetValue(AddressProperty); }
            set { SetValue(AddressProperty, value); }
        }

        public IRequestHandler RequestHandler { get; set; }

        public IDialogHandler DialogHandler { get; set; }

        public bool IsDisposed { get; private set; }

        public IBrowser GetBrowser()
        {
            return IsBrowserInitialized && !IsDisposed ? browser : null;
        }

        public void Dispose()
        {
            IsDisposed = true;
            RequestHandler = null;
        }

        /// <summary>
        /// Asks the handler first; a navigation it lets through is reported as a loaded document.
        /// </summary>
        private void Navigate()
        {
            var address = Address;
            if (!IsBrowserInitialized || IsDisposed || string.IsNullOrEmpty(address))
            {
                return;
            }

            var handler = RequestHandler;
            if (handler == null || !handler.OnBeforeBrowse(this, browser, browser, new Request(address), false, false))
            {
                handler?.OnDocumentAvailableInMainFrame(this, browser);
            }
        }

        private sealed class Browser : IBrowser, IFrame
        {
            private readonly ChromiumWebBrowser owner;

            public Browser(ChromiumWebBrowser owner)
            {
                this.owner = owner;
            }

            public void Reload(bool ignoreCache)
            {
                owner.Navigate();
            }
        }

        private sealed class Request : IRequest
        {
            public Request(string url)
            {
                Url = url;
            }

            public string Url { get; }
        }
    }
}
