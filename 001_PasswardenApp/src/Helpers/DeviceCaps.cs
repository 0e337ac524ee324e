/*
 * P/Invoke entries into gdi32: CreateDC yields a device context handle that GetDeviceCaps then
 * queries by index. SetLastError lets Marshal.GetLastWin32Error read the failure code.
 */
using System;
using System.Runtime.InteropServices;

namespace Passwarden.App.Helpers
{
    public static class DeviceCaps
    {
        [DllImport("gdi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateDC(string lpszDriver, string lpszDeviceName, string lpszOutput, IntPtr devMode);

        [DllImport("gdi32.dll", ExactSpelling = true, CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int GetDeviceCaps(IntPtr hDC, int nIndex);
    }
}
