using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.Models
{
    /// <summary>
    /// A notification the server stored for the user; its text comes from the event it carries.
    /// </summary>
    public partial class InternalNavigationNotificationSSEItem : InternalNavigationNotificationItem
    {
        public InternalNavigationNotificationSSEItem(RpcNotification rpcNotification)
        {
            RpcNotification = rpcNotification;
            IsRead = rpcNotification.IsProcessed;
            var notificationEvent = NotificationGenerator.GetInnerInfo(rpcNotification);
            Title = notificationEvent?.GetNotificationTitle();
            NotificationText = notificationEvent?.GetNotificationText();
        }

        public RpcNotification RpcNotification { get; }

        public string NotificationText { get; }

        public T GetNotificationData<T>()
        {
            return NotificationGenerator.ConverEventDataToObject<T>(RpcNotification.Data.ToString());
        }
    }
}
