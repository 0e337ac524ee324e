using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MetroLog;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using RpcClient.Rpc.Extended;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// The notifications page's list: the server's stored notifications of the kinds the app shows,
    /// the invites in them answered from here, and the unread count on the menu item.
    /// </summary>
    public class NotificationService : INotificationService
    {
        private static ILogger Logger
        {
            get { return LogManagerFactory.DefaultLogManager.GetLogger<NotificationService>(); }
        }
        private readonly IRpcServiceExtended rpcService;
        private readonly ToastService toastService;

        public ObservableCollection<InternalNavigationNotificationItem> Notifications { get; } = new ObservableCollection<InternalNavigationNotificationItem>();

        public NotificationService(IRpcServiceExtended rpcService, ToastService toastService)
        {
            this.rpcService = rpcService;
            this.toastService = toastService;
        }

        private InternalNavigationNotificationSSEItem[] Stored
        {
            get { return Notifications.OfType<InternalNavigationNotificationSSEItem>().ToArray(); }
        }

        public async void ReinitList()
        {
            try
            {
                var shown = (await rpcService.GetAllNotification())?
                    .Where(n => NotificationGenerator.GetInnerInfo(n)?.IsForUI == true)
                    .Select(n => new InternalNavigationNotificationSSEItem(n)).ToList();
                if (shown == null)
                {
                    return;
                }
                OnUI(() =>
                {
                    Notifications.Clear();
                    shown.ForEach(Notifications.Add);
                    UpdateNotificationCounter();
                });
            }
            catch (Exception ex)
            {
                Logger.Warn("Notifications not loaded", ex);
            }
        }

        public async void SetReadToAllNotification()
        {
            var unread = Stored.Where(n => !n.RpcNotification.IsProcessed).ToArray();
            try
            {
                if (unread.Length == 0 || await rpcService.AcknowledgeMassNotification(unread.Select(n => n.RpcNotification.Id).ToArray()) == null)
                {
                    return;
                }
                foreach (var item in unread)
                {
                    item.RpcNotification.IsProcessed = true;
                    item.IsRead = true;
                }
                UpdateNotificationCounter();
            }
            catch (Exception ex)
            {
                Logger.Warn("Notifications not marked read", ex);
            }
        }

        /// <summary>False when the server did not take the removal (its session ended).</summary>
        public async Task<bool> Remove(InternalNavigationNotificationSSEItem notification)
        {
            if (await rpcService.DeleteMassNotification(new[] { notification.RpcNotification.Id }) == null)
            {
                return false;
            }
            OnUI(() => Notifications.Remove(notification));
            UpdateNotificationCounter();
            return true;
        }

        public async void RemoveAll()
        {
            try
            {
                var stored = Stored;
                if (stored.Length > 0 && await rpcService.DeleteMassNotification(stored.Select(n => n.RpcNotification.Id).ToArray()) == null)
                {
                    return;
                }
                ClearData();
            }
            catch (Exception ex)
            {
                Logger.Warn("Notifications not removed", ex);
            }
        }

        /// <summary>The vault joins this account's vaults; the answered notification goes.</summary>
        public async Task AcceptVaultInvite(InternalNavigationNotificationSSEItem rpcNotification)
        {
            var vault = await rpcService.ConfirmVaultInvite(rpcNotification.GetNotificationData<InviteConfirmationEvent>().ConfirmationToken);
            await SimpleIoc.Default.GetInstance<SyncService>().OnUpdateVaultEvent(vault.VaultUUID);
            await Remove(rpcNotification);
        }

        public async Task DeclineVaultInvite(InternalNavigationNotificationSSEItem rpcNotification)
        {
            await rpcService.DeclineVaultInvite(rpcNotification.GetNotificationData<InviteConfirmationEvent>().ConfirmationToken);
            await Remove(rpcNotification);
        }

        /// <summary>The account takes the family's plan: its status is read again.</summary>
        public async Task AcceptFamilyInvite(InternalNavigationNotificationSSEItem Notification)
        {
            await rpcService.AcceptInviteBySlave(Notification.GetNotificationData<TeamSlaveNewInviteEvent>().Invite_uuid);
            await SimpleIoc.Default.GetInstance<AccountService>().UpdateAccountStatusAsync();
            await Remove(Notification);
        }

        public async Task DeclineFamilyInvite(InternalNavigationNotificationSSEItem rpcNotification)
        {
            await rpcService.DeclineInviteBySlave(rpcNotification.GetNotificationData<TeamSlaveNewInviteEvent>().Invite_uuid);
            await Remove(rpcNotification);
        }

        /// <summary>Hands the vault key to the invitee whose invite the notification tells of.</summary>
        public async Task ShareVaultInvite(InternalNavigationNotificationSSEItem notification)
        {
            var invite = notification.GetNotificationData<InviteUpdatedEvent>();
            await SimpleIoc.Default.GetInstance<IVaultsService>().ConnectSharedVault(invite.InviteId, invite.VaultUUID);
        }

        public void ShowToastNotification(string title, string text)
        {
            toastService.SendToast(title, text, null, null);
        }

        public void ClearData()
        {
            OnUI(Notifications.Clear);
            UpdateNotificationCounter();
        }

        public void UpdateNotificationCounter()
        {
            try
            {
                SimpleIoc.Default.GetInstance<ICountersService>().UpdateNotificationCounter(Stored.Count(n => !n.RpcNotification.IsProcessed));
            }
            catch (Exception ex)
            {
                Logger.Warn("Notification counter not updated", ex);
            }
        }

        /// <summary>The list is bound to the notifications page: it changes on the UI thread.</summary>
        private static void OnUI(Action change)
        {
            GalaSoft.MvvmLight.Threading.DispatcherHelper.CheckBeginInvokeOnUI(change);
        }
    }
}
