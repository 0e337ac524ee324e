/*
 * Checks the process working set every 30 seconds and trims it through MemHelper once it passes
 * 350,000,000 bytes.
 */
using System.Timers;
using Passwarden.App.Helpers;
using MetroLog;

namespace Passwarden.App.AppServices
{
    public class MemoryService
    {
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<MemoryService>();

        private Timer memoryTimer;

        public MemoryService()
        {
            memoryTimer = new Timer();
            memoryTimer.Elapsed += new ElapsedEventHandler(timerTimerCallback);
            // With AutoReset on, the timer keeps firing after each interval until it is stopped.
            memoryTimer.AutoReset = true;
            memoryTimer.Interval = 30000;
            memoryTimer.Start();
        }

        void timerTimerCallback(object sender, ElapsedEventArgs e)
        {
            if(System.Environment.WorkingSet > 350000000)
            {
                // The size is logged before and after the refresh so the effect of each trim can
                // be compared.
                Logger.Info("Environment.WorkingSet before refresh = " + System.Environment.WorkingSet.ToString());
                MemHelper.RefreshWorkingSetSize();
                Logger.Info("WorkingSet after refresh = " + System.Environment.WorkingSet.ToString());
            }
        }
    }
}
