/*
 * Bindable state for a navigation entry showing devices, plan and premium status. Each property is
 * a plain backing field raised through Set, and none is computed from another. DevicesString,
 * IsLimitDevicesExided and IsLimitEdge therefore do not change when DevicesLimit or
 * LoginDeviceNumber change, so whoever fills the item must keep them consistent.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Helpers;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;
using System.Windows.Input;

namespace Passwarden.App.Models
{
    public class ExternalNavigationTrialItem : ExternalNavigationItem
    {
        private int devicesLimit;
        public int DevicesLimit
        {
            get => devicesLimit;
            set => Set(ref devicesLimit, value);
        }

        private int loginDeviceNumber;
        public int LoginDeviceNumber
        {
            get => loginDeviceNumber;
            set => Set(ref loginDeviceNumber, value);
        }

        private int totalDevicesAmount;
        public int TotalDevicesAmount
        {
            get => totalDevicesAmount;
            set => Set(ref totalDevicesAmount, value);
        }

        private string devicesString;
        public string DevicesString
        {
            get => devicesString;
            set => Set(ref devicesString, value);
        }

        private string descriptionString;
        public string DescriptionString
        {
            get => descriptionString;
            set => Set(ref descriptionString, value);
        }

        private string planString;
        public string PlanString
        {
            get => planString;
            set => Set(ref planString, value);
        }

        /// <summary>
        /// Assigned from outside; the item never creates or runs the command itself, so it stays
        /// null until a caller supplies one.
        /// </summary>
        private ICommand trialCommand;
        public ICommand TrialCommand
        {
            get => trialCommand;
            set => Set(ref trialCommand, value);
        }

        private bool isPremium;
        public bool IsPremium
        {
            get => isPremium;
            set => Set(ref isPremium, value);
        }

        private bool isLimitDevicesExided;
        public bool IsLimitDevicesExided
        {
            get => isLimitDevicesExided;
            set => Set(ref isLimitDevicesExided, value);
        }

        private bool isLimitEdge;
        public bool IsLimitEdge
        {
            get => isLimitEdge;
            set => Set(ref isLimitEdge, value);
        }

        private string premiumString;
        public string PremiumString
        {
            get => premiumString;
            set => Set(ref premiumString, value);
        }

    }
}
