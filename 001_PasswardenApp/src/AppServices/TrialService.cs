/*
 * Exposes trial and subscription state taken from AccountService: the paid flag, the subscription
 * text and the device limit and counts. The device figures are copied from AccountService when the
 * messenger delivers UpdateTrialServiceCounter, which SyncService sends with its counter refresh,
 * or when IsLimitExceeded is read. Purchase loading goes through a PurchasesService resolved from
 * the SimpleIoc container.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using Passwarden.App.Views;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    public class TrialService : ITrialService
    {
        public int AllFreeRecords { get; private set; }
        public int FreeRecordsLeft { get; private set; }
        public bool IsTrialPageOpen { get; private set; }
        public bool IsLimitExceeded { get
            {
                UpdateFreeRecordsLeft();
                return isLimitExceeded;
            } }

        private IExternalNavigationService externalNavigationService;
        private IMessenger messenger;
        private AccountService accountService;
        private SyncService syncService;
        private PurchasesService PurchasesService;
        
        private readonly IRpcServiceExtended rpcService;

        private bool isLimitExceeded;

        public int TotalDevicesAmount { get; set; }

        public int DevicesLimit { get; set; }

        public int LoginDeviceNumber { get; set; }

        public bool IsTrialAccount
        {
            get
            {
                // A missing account status counts as a trial account, because only an explicit
                // IsPaidUser of true returns false.
                return accountService.AccountStatus?.IsPaidUser != true;
            }
        }


        public bool isUpgradeNeeded
        {
            get
            {
                // Both conditions are needed: FreeRecordsLeft 0 on an unpaid account gives true,
                // while a paid account gives false whatever the count.
                return FreeRecordsLeft <= 0 && IsTrialAccount;
            }
        }

        public string SubscriptionSting
        {
            get
            {
                return accountService.SubscriptionStatus;
            }
        }

        public TrialService(IExternalNavigationService externalNavigationService, IMessenger messenger, AccountService accountService, SyncService syncService, IRpcServiceExtended rpcService)
        {
            this.externalNavigationService = externalNavigationService;
            this.accountService = accountService;
            this.syncService = syncService;
            this.messenger = messenger;
            this.rpcService = rpcService;
            // This service is resolved from the global container, not received through the
            // constructor, so it must already be registered with SimpleIoc.
            PurchasesService = SimpleIoc.Default.GetInstance<PurchasesService>();

            // Ties the counter message to a refresh of the device figures; OnUpdateCounter awaits
            // UpdateTrialFreeRecords.
            this.messenger.Subscribe(AppMessages.UpdateTrialServiceCounter, this, OnUpdateCounter);
        }

        public async void GetPurchases()
        {
            var s = PurchasesService.Subscriptions;
            await PurchasesService.LoadAsync("com.zalsator.passwarden", "passwarden", default);
        }

        public async void RestorePurchases()
        {
        }

        public async void SendTrialRequest()
        {
            try
            {
                rpcService.GetTrial("personal");
            }
            catch (Exception ex)
            {
            }

        }

        private async void OnUpdateCounter()
        {
            await UpdateTrialFreeRecords();
        }



        /// <summary>
        /// Refreshing trial figures only re-reads the device figures.
        /// </summary>
        public async Task UpdateTrialFreeRecords(bool fromImport = false)
        {
            await GetDevicesLimit();
        }

        /// <summary>
        /// Copies the device limit, the total device count and the login device number from
        /// AccountService into the public properties.
        /// </summary>
        public async Task GetDevicesLimit()
        {
            accountService.UpdateAccountStatusAsync(default(CancellationToken));
            DevicesLimit = accountService.FreeDevicesLimit;
            TotalDevicesAmount = accountService.TotalDevicesAmount;
            LoginDeviceNumber = accountService.LoginDeviceNumber;
        }

        private async void UpdateFreeRecordsLeft()
        {
            await GetDevicesLimit();
            if (TotalDevicesAmount <= DevicesLimit)
            {
                isLimitExceeded = true;
            }
            else {
                isLimitExceeded = false;
            }
        }

        public async Task<bool> ShowTrialDialog()
        {
            return true;
        }
    }
}
