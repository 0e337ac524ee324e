/*
 * Backs a dialog that offers to install the WebView2 runtime. Install awaits
 * WebViewHelper.InstallRuntime, and on success sets DialogResult to true and hides the dialog.
 * Cancel sets it to false and hides the dialog, and a third command opens the download page in the
 * browser. The commands are created once in the constructor. The description is built from a
 * localized template with the localized Install label inserted as its argument.
 */
using GalaSoft.MvvmLight.Command;
using Passwarden.App.Helpers;
using Passwarden.App.Views;
using System;

namespace Passwarden.App.ViewModels
{
    public class InstallWebView2DialogViewModel : PropertyChangedBase
    {
        private readonly InstallWebView2Dialog dialog;

        private bool isRequesting;
        public bool IsRequesting { get => isRequesting; set => Set(ref isRequesting, value); }

        private string install_webview2_description_string;
        public string INSTALL_WEBVIEW2_DESCRIPTION_STRING { get => install_webview2_description_string; set => Set(ref install_webview2_description_string, value); }

        public string WebView2DownloadPageUrl { get; set; }

        public RelayCommand InstallCommand { get; private set; }
        public RelayCommand OpenWebView2DownloadPageCommand { get; private set; }
        public RelayCommand CancelCommand { get; private set; }

        public InstallWebView2DialogViewModel(
            InstallWebView2Dialog dialog)
        {
            this.dialog = dialog;

            InstallCommand = new RelayCommand(InstallCommandAction);
            OpenWebView2DownloadPageCommand = new RelayCommand(OpenWebView2DownloadPageCommandAction);
            CancelCommand = new RelayCommand(CancelCommandAction);

            WebView2DownloadPageUrl = "https://developer.microsoft.com/microsoft-edge/webview2/";

            INSTALL_WEBVIEW2_DESCRIPTION_STRING = "INSTALL_WEBVIEW2_DESCRIPTION".GetLocalizedStringWithArg("INSTALL".GetLocalizedString());
        }

        /// <summary>
        /// Because this is async void, an install failure is swallowed. The dialog then stays
        /// visible with DialogResult unset, so the user can retry or cancel, and IsRequesting is
        /// cleared either way.
        /// </summary>
        private async void InstallCommandAction()
        {
            try
            {
                IsRequesting = true;

                await WebViewHelper.InstallRuntime();

                dialog.DialogResult = true;
                dialog.Hide();
            }
            catch (Exception)
            {
            }
            finally
            {
                IsRequesting = false;
            }
        }

        private void OpenWebView2DownloadPageCommandAction()
        {
            UriHelper.OpenInWeb(WebView2DownloadPageUrl);
        }

        private void CancelCommandAction()
        {
            dialog.DialogResult = false;
            dialog.Hide();
        }
    }
}
