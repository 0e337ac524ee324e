/*
 * Holds notifications in an ObservableCollection, so bound views see items added and removed. It
 * also offers async accept and decline calls for vault and family invites, taking the SSE
 * notification item.
 */
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Passwarden.App.Models;
using RpcClient.Rpc.DataObjects;

namespace Passwarden.App.AppServices
{
    public interface INotificationService
    {
        ObservableCollection<InternalNavigationNotificationItem> Notifications { get; }

        void RemoveAll();

        /// <summary>
        /// Removing one notification is async and yields a bool, while RemoveAll is synchronous.
        /// </summary>
        Task<bool> Remove(InternalNavigationNotificationSSEItem notification);

        Task DeclineVaultInvite(InternalNavigationNotificationSSEItem rpcNotification);

        Task AcceptVaultInvite(InternalNavigationNotificationSSEItem rpcNotification);

        Task AcceptFamilyInvite(InternalNavigationNotificationSSEItem Notification);

        Task DeclineFamilyInvite(InternalNavigationNotificationSSEItem rpcNotification);

        void ShowToastNotification(string title, string text);

        void ReinitList();

        void SetReadToAllNotification();

        void ClearData();

        void UpdateNotificationCounter();

        /// <summary>
        /// ShareVaultInvite is async and takes the same SSE item type as the invite accept and
        /// decline calls.
        /// </summary>
        Task ShareVaultInvite(InternalNavigationNotificationSSEItem notification);
    }
}
