using System;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// The breaches found for one account and when they were looked up; the dashboard cache keeps
    /// one per account and drops it after a day.
    /// </summary>
    public class HaveIBeenPwnedInfoCollection
    {
        public DateTime Date { get; set; }

        public HaveIBeenPwnedInfo[] Items { get; set; }
    }
}
