/*
 * Trims the current process's working set through psapi EmptyWorkingSet, and any exception from
 * the call is ignored.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using MetroLog;

namespace Passwarden.App.Helpers
{
    public class MemoryUtility
    {
        [DllImport("psapi.dll")]
        private static extern int EmptyWorkingSet(IntPtr hwProc);

        private static ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<MemoryUtility>();

        public static void EmptyWorkingSetFunction()
        {
            try
            {
                // Pages moved out are loaded back on their next access, so this lowers the working
                // set without freeing memory the process still holds.
                EmptyWorkingSet(Process.GetCurrentProcess().Handle);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
