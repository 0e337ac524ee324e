using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Trial and subscription state: read-only flags and counts, plus settable DevicesLimit and
    /// LoginDeviceNumber. GetPurchases and SendTrialRequest return void, while the free-record and
    /// device-limit refreshes are async.
    /// </summary>
    public interface ITrialService
    {
        bool IsTrialAccount { get; }

        bool isUpgradeNeeded { get; }

        bool IsLimitExceeded { get; }

        bool IsTrialPageOpen { get; }

        int AllFreeRecords { get; }

        string SubscriptionSting { get; }

        int DevicesLimit { get; set; }

        int TotalDevicesAmount { get; }

        int LoginDeviceNumber { get; set; }

        void GetPurchases();

        void SendTrialRequest();

        Task UpdateTrialFreeRecords(bool fromImport = false);

        Task GetDevicesLimit();
    }
}
