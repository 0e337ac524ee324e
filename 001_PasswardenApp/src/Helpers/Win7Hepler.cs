using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Win32;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// What differs between Windows 7 and later Windows: whether the Windows Runtime services are
    /// there, and how links, mail and store apps are opened.
    /// </summary>
    public static class Win7Hepler
    {
        /// <summary>
        /// True on Windows 8 (NT 6.2) and later, where the Windows Runtime services exist.
        /// </summary>
        public static bool GetOS()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version >= new Version(6, 2);
        }

        /// <summary>
        /// Opens the link with the program the system has for it (browser, store, mail client).
        /// </summary>
        public static void LaunhcUriFromHelper(Uri uri)
        {
            Process.Start(new ProcessStartInfo(uri.OriginalString) { UseShellExecute = true });
        }

        public static Task SendMAilToSupport(string mailto)
        {
            LaunhcUriFromHelper(new Uri(mailto));
            return Task.CompletedTask;
        }

        /// <summary>
        /// An app counts as installed when a handler for its link scheme is registered, or when
        /// the store package is unpacked for this user.
        /// </summary>
        public static Task<bool> CheckInstaledApp(Uri uri, string packageFamilyName)
        {
            using (var scheme = Registry.ClassesRoot.OpenSubKey(uri.Scheme))
            {
                var packages = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Packages");
                return Task.FromResult(scheme?.GetValue("URL Protocol") != null || Directory.Exists(Path.Combine(packages, packageFamilyName)));
            }
        }
    }
}
