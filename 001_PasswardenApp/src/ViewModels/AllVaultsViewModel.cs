/*
 * Shows every record across all vaults as one list and chooses which record starts out selected.
 * RetrieveCollection awaits the AllItems category from the vaults service, loads it into
 * ItemsSource, hooks the change handlers and picks the selected item.
 * CreationItem_RecordCreationEnd adds any completed new record without a filter and then defers to
 * the base class.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight.Command;
using RpcClientExtended.DataObjects;
using Passwarden.App.Helpers;
using Passwarden.App.AppServices;
using MetroLog;
using GalaSoft.MvvmLight.Ioc;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Passwarden.App.Models;
using RpcBase;

namespace Passwarden.App.ViewModels
{
    public class AllVaultsViewModel : InternalCollectionContainer
    {
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<AllVaultsViewModel>();
        /// <summary>
        /// The heading text comes from localized resources under the ALL_ITEMS key.
        /// </summary>
        public string Name = "ALL_ITEMS".GetLocalizedString();

        /// <summary>
        /// The placeholder shown when the list is empty offers InternalAddNew, so that view can
        /// start a new record.
        /// </summary>
        public AllVaultsViewModel() : base()
        {
            defaultItem = new Models.InternalNavigationItem()
            {
                FrameContent = new Views.ItemsSourceEmptyGrid()
                {
                    DataContext = new ItemsSourceEmptyGridViewModel(InternalAddNew),
                },
            };
        }


        public override async void RetrieveCollection()
        {
            try
            {
                var result = await vaultsService.GetAllVaultsCategoryTypeCollection(CategoryType.AllItems);
                // Materialising the result once lets the count and the loop below share one
                // enumeration. A null result skips loading, and the current list and selection
                // stay as they are.
                var resultList = result?.ToList();
                if (resultList != null)
                {
                    // Above 250 records, ItemsSource is rebuilt from the list in one step and
                    // handlers are attached in parallel. Otherwise the records are appended one at
                    // a time to the existing collection.
                    if (resultList.Count() > 250)
                    {

                        ItemsSource = new ObservableCollection<InternalNavigationVRItem>(resultList);
                        ItemsSource.AsParallel().ForAll(cur => cur.PropertyChanged += Item_PropertyChanged);
                    }
                    else
                    {
                        foreach (var item in resultList)
                        {
                            ItemsSource.Add(item);
                            item.PropertyChanged += Item_PropertyChanged;
                        }
                    }
                    // Attaching this handler after the fill keeps the initial load from reaching
                    // ItemsSource_CollectionChanged.
                    ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                    // The selection falls through these levels: first the UUID kept across a page
                    // change, then the UUID saved before clearing, then the record with the first
                    // title by string order, and finally the empty-state defaultItem.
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
                                SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                            }
                        }

                    }
                    else
                    {
                        if (BeforeClearStaticSelectedUUID != null)
                        {
                            if (ItemsSource.FirstOrDefault(cur => cur.UUID == BeforeClearStaticSelectedUUID) != null)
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
                                    SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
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
                    }
                    // Clearing the UUID makes the page-change selection a one-time request.
                    onPageChangeSelectedItemUUID = null;
                }
            }
            catch (Exception)
            {
            }
        }



        public async override Task CreationItem_RecordCreationEnd(bool isCompleted)
        {
            if (CreationItem != null)
            {
                // The handler is detached before any branch runs, so it fires once for each
                // creation.
                CreationItem.ViewModel.RecordCreationEnd -= CreationItem_RecordCreationEnd;
                if (isCompleted)
                {
                    // Every completed record belongs in the all-items list, so it is added and
                    // selected without checking tags.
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
            // The base class finishes the creation flow only after the list and selection reflect
            // the outcome.
            await base.CreationItem_RecordCreationEnd(isCompleted);
        }
    }
}
