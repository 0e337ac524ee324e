/*
 * Manages the WebView2 runtime. One method launches the bootstrapper bundled under "Redist" next
 * to the app assembly, waits for it, and then creates the shared environment with a user data
 * folder under the app's temp path. The other checks for an installed stable runtime.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Core;
using Passwarden.App.AppServices;

namespace Passwarden.App.Helpers
{
    public class WebViewHelper
    {
        public static async Task InstallRuntime()
        {
            try
            {
                Process p = Process.Start(Path.Combine(Path.GetDirectoryName(typeof(App).Assembly.Location), "Redist", "MicrosoftEdgeWebview2Setup.exe"));
                // Blocks until the installer process exits.
                p.WaitForExit();
            }
            finally
            {
                // Runs in finally so Environment is created even when starting or waiting on the
                // installer throws; that exception still propagates afterwards.
                Environment = await CoreWebView2Environment.CreateAsync(null, DeviceInfoProvider.TempFolderPath + @"\WebView2\");
            }
        }

        public static bool DefineWebView2RuntimeExist()
        {
            try
            {
                string version = CoreWebView2Environment.GetAvailableBrowserVersionString();
                // Returns false for an empty version or the exact strings "dev", "beta" or
                // "canary".
                return !string.IsNullOrWhiteSpace(version) && version != "dev" && version != "beta" && version != "canary";
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return false;
            }
        }

        /// <summary>
        /// Stays null until InstallRuntime has created it.
        /// </summary>
        public static CoreWebView2Environment Environment { get; private set; }
    }
}
