/*
 * Index values for gdi32 GetDeviceCaps. Cast to int for its nIndex, they must keep these exact
 * numbers.
 */
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Passwarden.App.Helpers
{
    public enum DeviceCap
    {
        HORZRES = 8,
        VERTRES = 10,
        DESKTOPVERTRES = 117, // 0x00000075
        LOGPIXELSY = 90, // 0x0000005A
        DESKTOPHORZRES = 118, // 0x00000076
    }
}
