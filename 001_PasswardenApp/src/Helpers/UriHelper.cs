/*
 * Maps the current culture's language to a URL path segment and opens URLs with the operating
 * system's default handler.
 */
using System;
using System.Diagnostics;
using System.Globalization;

namespace Passwarden.App.Helpers
{
    public static class UriHelper
    {
        public static string GetLocaleForUrl()
        {
            try
            {
                // Uses CultureInfo.CurrentCulture (the formatting culture), not the UI culture.
                switch (CultureInfo.CurrentCulture.TwoLetterISOLanguageName)
                {
                    case "fr":
                        return "/fr/";
                    case "tr":
                        return "/tr/";
                    case "ru":
                        return "/ru/";
                    case "pt":
                        return "/pt/";
                    case "ja":
                        // Japanese ("ja") maps to "/jp/"; every other listed language uses its own
                        // code.
                        return "/jp/";
                    case "es":
                        return "/es/";
                    case "de":
                        return "/de/";
                    case "ko":
                        return "/ko/";
                    case "zh":
                        return "/zh/";
                }
                // Any unlisted language gets the root path.
                return "/";
            }
            catch
            {
                return "/";
            }
        }

        public static void OpenInWeb(string uri)
        {
            try
            {
                // UseShellExecute hands the URL to the shell, which opens the default browser. Any
                // failure is swallowed, so the caller gets no signal.
                Process.Start(new ProcessStartInfo(uri) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }

        public static void OpenInWeb(Uri uri)
        {
            try
            {
                // A null uri throws at ToString inside the try and is swallowed like any other
                // failure.
                Process.Start(new ProcessStartInfo(uri.ToString()) { UseShellExecute = true });
            }
            catch (Exception)
            {
            }
        }
    }
}
