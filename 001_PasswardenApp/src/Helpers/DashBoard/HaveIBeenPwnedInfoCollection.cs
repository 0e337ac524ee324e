using RpcClientExtended.DataObjects;
using System;

namespace Passwarden.App.Helpers.DashBoard
{
    /// <summary>
    /// The breaches found for one account and when they were looked up; DashBoardCache keeps one
    /// per account for a day.
    /// </summary>
    public class HaveIBeenPwnedInfoCollection
    {
        public DateTime Date { get; set; }

        public HaveIBeenPwnedInfo[] Breaches { get; set; }
    }
}
