/*
 * Maintains the notifications list pane. RetrieveCollection binds ItemsSource to the notification
 * service's collection, subscribes to its changes and asks the service to rebuild it.
 * ClearCollection, which also runs when the shell leaves its External part, unsubscribes and drops
 * the reference. SelectedItem follows the list: it holds the most recently updated notification
 * when items appear, and a placeholder grid with a localized empty message when the list empties
 * or resets.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.Extended;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.AppServices;
using Passwarden.App.Views;


using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;

namespace Passwarden.App.ViewModels
{
    public class NotificationsViewModel : ViewModelBase
    {
        public IOnBoardingService OnBoardingService { get; }

        private INotificationService notificationService;
        private InternalNavigationItem defaultItem;

        private ObservableCollection<InternalNavigationNotificationItem> itemsSource;
        public ObservableCollection<InternalNavigationNotificationItem> ItemsSource
        {
            get => itemsSource;
            set => Set(ref itemsSource, value);
        }

        private InternalNavigationItem selectedItem;
        public InternalNavigationItem SelectedItem
        {
            get => selectedItem;
            set => Set(ref selectedItem, value);
        }

        public NotificationsViewModel(INotificationService notificationService, IOnBoardingService onBoardingService)
        {
            OnBoardingService = onBoardingService;
            this.notificationService = notificationService;
            // Placeholder selection for an empty list. It is built once and reused each time the
            // list empties.
            defaultItem = new InternalNavigationItem
            {
                FrameContent = new ItemsSourceEmptyGrid
                {
                    DataContext = new ItemsSourceEmptyGridViewModel("NOTIFICATIONS_LIST_IS_EMPTY".GetLocalizedString())
                }
            };

            SimpleIoc.Default.GetInstance<IShellNavigationService>().PartChanged += NotificationsViewModel_PartChanged;
        }

        private void NotificationsViewModel_PartChanged(ShellNavigationPart oldPart, ShellNavigationPart curPart)
        {
            // Only a transition away from External releases the collection. RetrieveCollection
            // adds the handler again later.
            if (oldPart == ShellNavigationPart.External)
            {
                ClearCollection();
            }
        }

        public void ClearCollection()
        {
            if (ItemsSource != null)
            {
                // Unsubscribes before dropping the reference so later changes to the service's
                // collection no longer reach this view model.
                ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                ItemsSource = null;
            }
        }

        public void RetrieveCollection()
        {
            InitializeNotificationService();
            // Selection is set from the current contents before ReinitList runs. Any changes
            // ReinitList raises then reach ItemsSource_CollectionChanged.
            notificationService.ReinitList();
        }

        private void InitializeNotificationService()
        {
            ItemsSource = notificationService.Notifications;
            ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;

            if (ItemsSource != null)
            {
                if (ItemsSource.Count > 0)
                {
                    // Picks the item with the latest UpdatedDate, not the first one in list order.
                    SelectedItem = ItemsSource.OrderByDescending(cur => cur.UpdatedDate).FirstOrDefault();
                }
                else
                {
                    SelectedItem = defaultItem;
                }
            }
        }

        private void ItemsSource_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (ItemsSource == null)
                return;

            // An add that leaves exactly one item selects it, and adds to a longer list keep the
            // current selection. A removal that empties the list, or a Reset, selects the
            // placeholder. Other removals keep SelectedItem even if the removed item was the
            // selected one.
            if (e.NewItems != null && ItemsSource.Count == 1)
            {
                SelectedItem = ItemsSource.OrderByDescending(cur => cur.UpdatedDate).FirstOrDefault();
            }
            else if (e.OldItems != null && ItemsSource.Count == 0)
            {
                SelectedItem = defaultItem;
            }
            else if (e.Action == NotifyCollectionChangedAction.Reset)
            {
                SelectedItem = defaultItem;
            }
        }

        public RelayCommand ReadAllCommand
        { 
            get => new RelayCommand
            (
                () =>
                {
                    // Flags each loaded item as read, then has the service mark all notifications
                    // read. With no list loaded, only the service call runs.
                    if (itemsSource != null)
                    {
                        foreach (var item in itemsSource)
                        {
                            item.IsRead = true;
                        }
                    }

                    notificationService.SetReadToAllNotification();
                }, 
                false
            );
        }

        public RelayCommand DeleteAllCommand
        {
            get => new RelayCommand
            (
                () =>
                {
                    // Any resulting change to the bound collection reaches
                    // ItemsSource_CollectionChanged, which selects the placeholder once the list
                    // is empty.
                    notificationService.RemoveAll();
                }, 
                false
            );
        }
    }
}
