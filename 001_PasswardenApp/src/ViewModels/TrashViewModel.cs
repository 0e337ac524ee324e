/*
 * Keeps the trash list's observable collection, its selected item and the trash counter in step
 * with the vaults service. RetrieveCollection does a full reload. The messenger-driven
 * OnUpdateTrash instead merges the fresh trash collection into the existing list by UUID, then
 * pushes the count to the counters service. Both paths finish in DefineSelectedItem, which picks
 * the selection from a pending page-change UUID, a UUID remembered before clearing, or a fallback.
 * ClearData nulls the collection, so merges do nothing until RetrieveCollection creates it again.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;

namespace Passwarden.App.ViewModels
{
    public class TrashViewModel: InternalCollectionContainer
    {

        private readonly ICountersService countersService;
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<TrashViewModel>();
        public TrashViewModel(ICountersService countersService)
        {
            this.countersService = countersService;
            // Placeholder used as the selection when the list is empty; it holds a grid with the
            // localized empty-trash message and is never added to ItemsSource.
            defaultItem = new InternalNavigationItem
            {
                FrameContent = new ItemsSourceEmptyGrid
                {
                    DataContext = new ItemsSourceEmptyGridViewModel("TRASH_LIST_IS_EMPTY".GetLocalizedString())
                },
            };
            isStaticViewModel = true;
            // All three messages go to the same merge handler, so vault initialization, external
            // reinitialization and explicit trash updates refresh the list and counter in the same
            // way.
            messenger.Subscribe(AppMessages.VaultsInitialized, this, OnUpdateTrash);
            messenger.Subscribe(AppMessages.ExternalReinitialized, this, OnUpdateTrash);
            messenger.Subscribe(AppMessages.UpdateTrash, this, OnUpdateTrash);
        }

        public async override void RetrieveCollection()
        {
            try
            {
                if (ItemsSource == null)
                {
                    ItemsSource = new ObservableCollection<InternalNavigationVRItem>();
                }

                if (ItemsSource.Count > 0)
                {
                    ItemsSource.Clear();
                }

                // A null result leaves the list empty and skips selection entirely, so
                // SelectedItem keeps whatever it held before.
                var items = (await vaultsService.GetTrashCollection())?.ToList();
                if (items != null)
                {
                    foreach (var item in items)
                    {
                        ItemsSource.Add(item);
                    }
                    await Task.Delay(100);
                    DefineSelectedItem();
                }
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        public void ClearData()
        {
            // Afterwards ItemsSource is null, so UpdateItemsSource returns early and OnUpdateTrash
            // reports a count of 0 until RetrieveCollection rebuilds the list.
            ClearCollection();
            ItemsSource = null;
            SelectedItem = null;
        }

        /// <summary>
        /// Async void because it is the messenger callback; the counter is updated only after the
        /// merge has finished, and gets 0 when ItemsSource is null.
        /// </summary>
        public async void OnUpdateTrash()
        {
            try
            {
                await UpdateItemsSource();
                countersService.UpdateTrashCounter(ItemsSource?.Count ?? 0);
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        private async Task UpdateItemsSource()
        {
            try
            {
                var collection = (await vaultsService.GetTrashCollection())?.ToList();
                // Without a fresh list there is nothing to merge, and without an existing list
                // there is nothing to merge into; in both cases the list and selection stay
                // untouched.
                if (collection == null || ItemsSource == null)
                {
                    return;
                }

                // Walks backwards so RemoveAt does not shift indices not yet visited. Example:
                // list A(rev 1), B(rev 2) and fresh collection B(rev 3), C(rev 1). A is removed, B
                // is replaced in place by the rev 3 copy, and the loop below appends C.
                for (var i = ItemsSource.Count - 1; i >= 0; i--)
                {
                    var item = collection.FirstOrDefault(cur => cur.UUID == ItemsSource[i].UUID);

                    if (item == null)
                    {
                        ItemsSource.RemoveAt(i);
                    }
                    else if (item.RevisionID > ItemsSource[i].RevisionID)
                    {
                        // Replaced only when the fresh copy has a higher RevisionID; an equal or
                        // lower one keeps the existing object.
                        ItemsSource[i] = item;
                    }
                }

                // New UUIDs are appended at the end in the service's order, not sorted into place.
                foreach (var newItem in collection)
                {
                    if (!ItemsSource.Any(cur => cur.UUID == newItem.UUID))
                    {
                        ItemsSource.Add(newItem);
                    }
                }

                DefineSelectedItem();
            }
            catch (Exception e)
            {
                // ignored
            }
        }

        /// <summary>
        /// Picks the selection in priority order: the pending page-change UUID (only when the list
        /// is non-empty), else the UUID remembered before clearing, else the fallback. A UUID that
        /// matches nothing also drops to the fallback. The fallback is defaultItem for an empty
        /// list; otherwise it is the item whose Title sorts last under the default string comparer,
        /// so with titles Alpha and Zeta, Zeta is chosen.
        /// </summary>
        private void DefineSelectedItem()
        {
            if (onPageChangeSelectedItemUUID != null && ItemsSource.Count != 0)
            {
                SelectedItem = ItemsSource.FirstOrDefault(cur => cur.UUID == onPageChangeSelectedItemUUID);
                if (SelectedItem == null)
                {
                    if (ItemsSource.Count == 0)
                    {
                        SelectedItem = defaultItem;
                    }
                    else
                    {
                        SelectedItem = ItemsSource.OrderByDescending(cur => cur.Title).FirstOrDefault();
                    }
                }
            }
            else
            {
                if (BeforeClearStaticSelectedUUID != null)
                {
                    var singleItemBeforeClear = ItemsSource.FirstOrDefault(cur =>
                        cur.UUID == BeforeClearStaticSelectedUUID);
                    if (singleItemBeforeClear != null)
                    {
                        SelectedItem = ItemsSource.FirstOrDefault(cur => cur.UUID == BeforeClearStaticSelectedUUID);
                    }
                    else
                    {
                        if (ItemsSource.Count == 0)
                        {
                            SelectedItem = defaultItem;
                        }
                        else
                        {
                            SelectedItem = ItemsSource.OrderByDescending(cur => cur.Title).FirstOrDefault();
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
                        SelectedItem = ItemsSource.OrderByDescending(cur => cur.Title).FirstOrDefault();
                    }
                }
            }

            // Cleared on every call, so a page-change UUID is applied once;
            // BeforeClearStaticSelectedUUID is not reset here and keeps steering later selections.
            onPageChangeSelectedItemUUID = null;
        }

    }
}
