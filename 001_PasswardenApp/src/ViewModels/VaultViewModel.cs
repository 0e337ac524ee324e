/*
 * Loads one vault's items into the inherited shared list, chooses which item is selected, and
 * switches between the item view and the vault's own edit frame. RetrieveCollection fills
 * ItemsSource through the UI dispatcher, then picks a selection in priority order: a UUID
 * requested while the page was inactive, then the vault itself, then
 * BeforeClearStaticSelectedUUID, and otherwise the first item by title or an empty placeholder.
 * isActivePage becomes true when a load reaches its end and false again in ClearCollection.
 * SetVaultEditFrameAsContent and SetVaultViewFrameAsContent read that flag, either selecting at
 * once or deferring through onPageChangeSelectedItemUUID, which RetrieveCollection consumes and
 * clears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Passwarden.App.Models;
using System.Threading.Tasks;
using MetroLog;
using Passwarden.App.Views;
using Passwarden.App.Helpers;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.ViewModels
{
    public class VaultViewModel:InternalCollectionContainer
    {
        /// <summary>
        /// True once RetrieveCollection has chosen a selection and false after ClearCollection;
        /// decides whether edit-frame requests apply now or are stored for the next load.
        /// </summary>
        private bool isActivePage;
        public Vault Vault { get; private set; }
        private ILogger Logger
        {
            get
            {
                // A logger is fetched from the default MetroLog manager on each access, not
                // cached.
                return LogManagerFactory.DefaultLogManager.GetLogger<VaultViewModel>();
            }
        }

        public VaultViewModel(Vault vault)
        {
            Vault = vault;
            // Placeholder selected whenever the vault has no items; its empty-grid view model
            // receives InternalAddNew as its callback.
            defaultItem = new InternalNavigationItem { FrameContent = new ItemsSourceEmptyGrid { DataContext = new ItemsSourceEmptyGridViewModel(InternalAddNew) } };
        }
        public override void ClearCollection()
        {
            base.ClearCollection();
            // Reset after the base clear so edit requests made before the next load are deferred
            // rather than selecting into an empty list.
            isActivePage = false;
        }
        public override async void RetrieveCollection()
        {
            try
            {
                // A null answer ends the load early, leaving isActivePage false.
                IEnumerable<InternalNavigationVRItem> answerCategories = await vaultsService.GetCategoryTypeCollection(CategoryType.AllItems);
                List<InternalNavigationVRItem> itemsQuery = answerCategories?.ToList();
                if (itemsQuery == null)
                {
                    return;
                }

                // The loop runs on a worker thread, but each Add is sent to the WPF UI thread with
                // a synchronous Invoke because the bound collection must change there; the
                // PropertyChanged subscription runs on the worker after each add returns.
                await Task.Run(delegate
                {
                    foreach (InternalNavigationVRItem item in itemsQuery)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(delegate
                        {
                            ItemsSource.Add(item);
                        });
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                });
                // Subscribed only after the initial fill, so the bulk adds above raise no
                // ItemsSource_CollectionChanged calls.
                ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                await Task.Delay(100);
                // With no pending or remembered UUID, items titled "Bank" and "Alpha" end with
                // "Alpha" selected, since the fallback orders by Title.
                if (onPageChangeSelectedItemUUID != null && ItemsSource.Count != 0)
                {

                    SelectedItem = ItemsSource.FirstOrDefault(cur => cur.UUID == onPageChangeSelectedItemUUID);
                    if (SelectedItem == null)
                    {
                        // A pending UUID that matches no item but equals the vault's own UUID was
                        // stored by SetVaultEditFrameAsContent; the edit frame is rebuilt and the
                        // vault item selected.
                        if (onPageChangeSelectedItemUUID == Vault.SelfInternalItem.Vault.RpcVault.VaultUUID)
                        {
                            Vault.SelfInternalItem.SetForceFrameContent(GridType.Edit);
                            SelectedItem = Vault.SelfInternalItem;
                        }
                        else if (ItemsSource.Count == 0)
                        {
                            SelectedItem = defaultItem;
                        }
                        else
                        {
                            SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault(); ;
                        }
                    }
                }
                else if (onPageChangeSelectedItemUUID == Vault.RpcVault.VaultUUID)
                {
                    SelectedItem = Vault.SelfInternalItem;
                }
                else if (BeforeClearStaticSelectedUUID != null)
                {
                    if (ItemsSource.FirstOrDefault(cur => cur.UUID == BeforeClearStaticSelectedUUID) != null)
                    {
                        SelectedItem = ItemsSource.FirstOrDefault(cur => cur.UUID == BeforeClearStaticSelectedUUID);
                    }
                    else
                    {
                        if (Vault.SelfInternalItem.UUID == BeforeClearStaticSelectedUUID)
                        {
                            SelectedItem = Vault.SelfInternalItem;
                        }
                        else
                        {
                            if (ItemsSource.Count == 0)
                            {
                                SelectedItem = defaultItem;
                            }
                            else
                            {
                                SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                            }
                        }
                    }
                }
                else
                {
                    if (ItemsSource.Count == 0)
                    {
                        SelectedItem = defaultItem;
                    }
                    else
                    {
                        SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                    }
                }
                // The pending request is consumed, and from here on edit and view requests act on
                // SelectedItem directly.
                onPageChangeSelectedItemUUID = null;
                isActivePage = true;
            }
            catch (Exception)
            {
                ;
            }
        }
        public void ShowDefaultEmptyItem()
        {
            SelectedItem = defaultItem;
        }
        public override async Task CreationItem_RecordCreationEnd(bool isCompleted)
        {
            if (CreationItem != null)
            {
                // Unsubscribed first so this handler runs once per creation.
                CreationItem.ViewModel.RecordCreationEnd -= CreationItem_RecordCreationEnd;
                if (isCompleted)
                {
                    // A completed record is added and selected only when it belongs to this vault;
                    // a different vault, a cancelled creation or no creation item restores the
                    // selection from before creation, and the base handler runs last.
                    if (CreationItem.Vault.RpcVault.VaultUUID == Vault.RpcVault.VaultUUID)
                    {
                        ItemsSource.Add(CreationItem);
                        SelectedItem = CreationItem;
                    }
                    else
                    {
                        SelectedItem = selectedBeforeCreationItem;
                    }
                }
                else
                {
                    SelectedItem = selectedBeforeCreationItem;
                }
            }
            else
            {
                SelectedItem = selectedBeforeCreationItem;
            }
            await base.CreationItem_RecordCreationEnd(isCompleted);
        }

        public void SetVaultViewFrameAsContent()
        {
            // Leaving the vault's own view: when active with the vault item selected, the first
            // item by title or the placeholder replaces it.
            if (isActivePage && SelectedItem == Vault.SelfInternalItem)
            {
                if (!ItemsSource.Any())
                {
                    SelectedItem = defaultItem;
                }
                else
                {
                    SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                }
            }
            else
            {
                // When inactive, a pending request for the vault item is dropped so the next load
                // won't reopen its edit frame.
                if(Vault.SelfInternalItem.UUID == onPageChangeSelectedItemUUID)
                {
                    onPageChangeSelectedItemUUID = null;
                }
            }

        }
        public async Task SetVaultEditFrameAsContent(bool forceUpdate = false)
        {
            // Invites are initialised before the edit frame is built; forceUpdate rebuilds the
            // frame, otherwise it is set lazily.
            await vaultsService.InitVaultInvites(Vault);
            if (forceUpdate)
            {
                Vault.SelfInternalItem.SetForceFrameContent(GridType.Edit);
            }
            else
            {
                Vault.SelfInternalItem.SetLazyFrameContent(GridType.Edit);
            }
            if (isActivePage)
            {
                SelectedItem = Vault.SelfInternalItem;
            }
            else
            {
                // Stored for RetrieveCollection, which then forces the edit frame and selects the
                // vault item.
                onPageChangeSelectedItemUUID = Vault.SelfInternalItem.Vault.RpcVault.VaultUUID;
            }
        }

    }

}
