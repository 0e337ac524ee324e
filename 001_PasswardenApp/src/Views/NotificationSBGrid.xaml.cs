/*
 * Hosts a Chromium browser that shows a sales banner page, sized to its content area, and passes
 * each navigation the browser requests to the view model. Setup runs in a fixed order: the Loaded
 * handler stores the browser and installs a request handler once, and when the browser reports
 * initialization the banner address is set and loaded. A burst of resizes reloads the page only
 * once, after the last one. The browser is disposed when the shell leaves the External part.
 */
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using CefSharp;
using CefSharp.Wpf;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using GalaSoft.MvvmLight.Threading;

namespace Passwarden.App.Views
{
	/// <summary>
	/// Логика взаимодействия для NotificationSBGrid.xaml
	/// </summary>
	public partial class NotificationSBGrid : Grid
	{
		ChromiumWebBrowser webView;
		/// <summary>
		/// All instances share this field, which the static constructor resolves once from the IoC
		/// container.
		/// </summary>
		static IShellNavigationService shellNavigationService;
		/// <summary>
		/// This counts resize delays that are still pending, and it reaches zero only when the last
		/// one finishes.
		/// </summary>
		int sizeChangedDebounce;
		/// <summary>
		/// This guards WebView_Loaded so that the request handler is installed only on the first
		/// load, even if Loaded fires again.
		/// </summary>
		bool isInitialized;

		static NotificationSBGrid() {
			shellNavigationService = SimpleIoc.Default.GetInstance<IShellNavigationService>();
		}

		public NotificationSBGrid() {
			shellNavigationService.PartChanged += ShellNavigationService_PartChanged;
			InitializeComponent();
		}

		void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart cutPart) {
			// Cleanup happens only when the shell leaves the External part. The instance then
			// unsubscribes, so the static service no longer holds a reference to it.
			if (prevPart == ShellNavigationPart.External) {
				webView?.Dispose();
				shellNavigationService.PartChanged -= ShellNavigationService_PartChanged;
			}
		}

		// Fix mouse wheel event to parent container
		private void WebView_PreviewMouseWheel(object sender, MouseWheelEventArgs e) {
			if (!e.Handled) {
				e.Handled = true;
				// Re-raising the wheel event on the parent lets the enclosing container scroll
				// instead of the browser swallowing the event.
				var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta) {
					RoutedEvent = MouseWheelEvent,
					Source = sender
				};
				var parent = ((Control)sender).Parent as UIElement;
				parent.RaiseEvent(eventArg);
			}
		}

		private async void ContentControl_SizeChanged(object sender, SizeChangedEventArgs e) {
			var content = ContentControl.Content;
			if (content is ChromiumWebBrowser webView) {
				webView.Height = ContentControl.ActualHeight - 3;
				webView.Width = ContentControl.ActualWidth - 3;
				// For example, three resizes 50 ms apart raise the counter to 3. Each delay then
				// ends and decrements it, and only the last brings it to 0 and reloads the page.
				sizeChangedDebounce++;
				await Task.Delay(200);
				sizeChangedDebounce--;
				if (sizeChangedDebounce == 0) {
					// Force reload on size changed
					if (webView.IsBrowserInitialized) {
						webView.Reload();
					}
				}
			}
		}

		private void WebView_Loaded(object sender, RoutedEventArgs e) {
			if (isInitialized) return;

			webView = sender as ChromiumWebBrowser;
			// The 3-pixel inset matches the sizing in ContentControl_SizeChanged.
			webView.Height = ContentControl.ActualHeight - 3;
			webView.Width = ContentControl.ActualWidth - 3;

			var customRequestHandler = new CustomRequestHandler();
			customRequestHandler.OnNavigatedAsync += (url) => {
				// The URL is processed by the view model on the UI thread through
				// DispatcherHelper.
				DispatcherHelper.RunAsync( async () => {
					await (DataContext as NotificationSBGridViewModel).ProcessUrl(url);
				});
			};
			webView.RequestHandler = customRequestHandler;
			isInitialized = true;
		}

		
		private void WebView_IsBrowserInitializedChanged(object sender, DependencyPropertyChangedEventArgs e) {
			if (webView.IsDisposed)
				return;

			webView.DialogHandler = null;
			// A null banner URL leaves Address null.
			webView.Address = (DataContext as NotificationSBGridViewModel).SBItem.SalesBannerUrl?.ToString();
			webView.Reload(true);
		}
	}
	}
