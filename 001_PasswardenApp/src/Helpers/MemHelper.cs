/*
 * Trims the current process's working set through kernel32.
 */
using System;
using System.Runtime.InteropServices;

namespace Passwarden.App.Helpers
{
    public static class MemHelper
    {
        [DllImport("KERNEL32.DLL", EntryPoint = "SetProcessWorkingSetSize", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern bool SetProcessWorkingSetSize(IntPtr pProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        [DllImport("KERNEL32.DLL", EntryPoint = "GetCurrentProcess", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
        public static extern IntPtr GetCurrentProcess();

        public static void RefreshWorkingSetSize()
        {
            // Passing -1 for both limits asks Windows to remove as many pages as possible from the
            // working set. The return value is ignored.
            SetProcessWorkingSetSize(GetCurrentProcess(), -1, -1);
        }
    }
}
