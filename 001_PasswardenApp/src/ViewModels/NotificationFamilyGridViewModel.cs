/*
 * Wraps a family notification item for a bound view. The item is set once in the constructor and
 * is exposed read-only through Item.
 */
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;


using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Models;

namespace Passwarden.App.ViewModels
{
    public class NotificationFamilyGridViewModel : ViewModelBase
    {
        public InternalNavigationNotificationFamilyItem Item { get; private set; }

        public NotificationFamilyGridViewModel(InternalNavigationNotificationFamilyItem item)
        {
            Item = item;
        }
    }
}
