/*
 * Holds an application-wide Window reference and reads the desktop pixel resolution of a named
 * display device.
 */
using System.Drawing;
using System.Windows;

namespace Passwarden.App.Helpers
{
    public static class ApplicationHelper
    {
        public static Window Window { get; set; }
        public static System.Windows.Size GetHostingScreenSize(string devicename)
        {
            var dc = DeviceCaps.CreateDC(devicename, "", "", System.IntPtr.Zero);
            var screenVerticalDpi = DeviceCaps.GetDeviceCaps(dc, (int)DeviceCap.DESKTOPVERTRES);
            var screenHorizontalDpi = DeviceCaps.GetDeviceCaps(dc, (int)DeviceCap.DESKTOPHORZRES);
            // Width is the horizontal resolution and height the vertical one, both read from
            // device caps DESKTOPHORZRES and DESKTOPVERTRES.
            var screenSizeInWorkingPixels = new System.Windows.Size(screenHorizontalDpi, screenVerticalDpi);
            return screenSizeInWorkingPixels;
        }
    }
}
