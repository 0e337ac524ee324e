/*
 * Lists the records that carry one tag and keeps that list's selection in step with page
 * navigation. RetrieveCollection fills ItemsSource from the vaults service for Tag, hooks the item
 * and collection change handlers, and then selects an item from a remembered UUID, the first
 * title, or an empty-state item. When record creation ends, CreationItem_RecordCreationEnd reads
 * the new record's decrypted payload to decide whether it belongs in this tag list. It then hands
 * control to the base class.
 */
using System;
using System.Collections.Generic;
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
using System.Diagnostics;
using RpcBase;

namespace Passwarden.App.ViewModels
{
    public class AllTagsViewModel : InternalCollectionContainer
    {
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<AllVaultsViewModel>();
        public string Tag { get; set; }

        /// <summary>
        /// Resolved once from the SimpleIoc container when the type is first used, and shared by
        /// every instance.
        /// </summary>
        private static ExternalNavigationViewModel externalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
        private static CryptoService cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();

        /// <summary>
        /// defaultItem is the placeholder selection for an empty list: its frame shows the
        /// empty-grid view, wired to InternalAddNew so that view can start a new record.
        /// </summary>
        public AllTagsViewModel(string Tag) : base()
        {
            this.Tag = Tag;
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
                // The lookup is synchronous here, so this method never awaits despite being async.
                var result = vaultsService.GetAllVaultsTagCollection(Tag);

                if(result != null)
                {
                    // Above 250 records, ItemsSource is replaced by one new collection built in a
                    // single step, and handlers are attached in parallel. At or below, each record
                    // is added one at a time, and each Add raises its own change notification. For
                    // example, 300 records give one new collection, while 40 records give 40
                    // separate Add calls.
                    if (result.Count() > 250)
                    {
                        ItemsSource = new ObservableCollection<InternalNavigationVRItem>(result);
                        ItemsSource.AsParallel().ForAll(cur => cur.PropertyChanged += Item_PropertyChanged);
                    }
                    else
                    {
                        foreach (var item in result)
                        {
                            ItemsSource.Add(item);
                            item.PropertyChanged += Item_PropertyChanged;
                        }
                    }
                    // The collection handler is attached only after loading, so the initial fill
                    // does not reach ItemsSource_CollectionChanged.
                    ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;
                    // The first choice is the UUID kept across a page change. If that UUID is not
                    // in the list, the record whose title sorts first is selected; for example,
                    // with "Bank" and "Alpha", "Alpha" is chosen.
                    if (onPageChangeSelectedItemUUID != null && ItemsSource.Count != 0)
                    {
                        SelectedItem = ItemsSource.FirstOrDefault(cur => cur.UUID == onPageChangeSelectedItemUUID);
                        if (SelectedItem == null)
                        {
                            if(ItemsSource.Count == 0)
                            {
                                SelectedItem = defaultItem;
                            }
                            else
                            {
                                SelectedItem = ItemsSource.OrderBy(cur=>cur.Title).FirstOrDefault();
                            }
                        }
                        
                    }
                    else
                    {
                        // With no page-change UUID, the UUID saved before the list was cleared is
                        // tried next, and the same fallbacks follow.
                        if (BeforeClearStaticSelectedUUID != null)
                        {
                            if(ItemsSource.FirstOrDefault(cur => cur.UUID == BeforeClearStaticSelectedUUID) != null)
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
                                    SelectedItem = ItemsSource.OrderBy(cur=>cur.Title).FirstOrDefault();
                                }
                            }
                            
                        }
                        else
                        {
                            // An empty list shows the defaultItem placeholder rather than leaving
                            // nothing selected.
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
                    // The page-change UUID is used once, so a later reload falls back to the other
                    // rules.
                    onPageChangeSelectedItemUUID = null;
                }
            }
            catch (Exception)
            {
                Debugger.Break();
            }
        }

        public async override Task CreationItem_RecordCreationEnd(bool isCompleted)
        {
            if (CreationItem != null)
            {
                // Unsubscribing first means this handler runs only once for this creation item,
                // whatever branch follows.
                CreationItem.ViewModel.RecordCreationEnd -= CreationItem_RecordCreationEnd;
                if (isCompleted)
                {
                    // When the navigation has a selected tag, the new record is added only if its
                    // own tags include that tag. With no tag selected, it is added
                    // unconditionally.
                    if (AllTagsViewModel.externalNavigation.TagsItem.SelectedTag != null)
                    {
                        try
                        {
                            string decrypted = "";
                            try
                            {
                                // The payload is decrypted with the record's vault UUID. If that
                                // fails, the text stays empty, parsing below throws, and the outer
                                // catch leaves the record out of this list.
                                decrypted = cryptoService.DecryptEncodedString(CreationItem.RecordType.Payload, CreationItem.Vault.VaultUUID);
                            }
                            catch (Exception) { }
                            var parsed = JObject.Parse(decrypted);
                            foreach (var i in parsed)
                            {
                                // Only a top-level "components" object that has a "tags" entry is
                                // examined. That entry is read as a JSON array of TagsModelRpc
                                // objects.
                                if (i.Key == "components" && i.Value["tags"] != null)
                                {
                                    var item = parsed.Value<JObject>("components").Property("tags").Value.ToString();
                                    var resultArray = JArray.Parse(item);
                                    var itemObject = new List<TagsModelRpc>();
                                    itemObject = resultArray.ToObject<List<TagsModelRpc>>();
                                    // A match compares the Tag values exactly, for example "work"
                                    // against "work".
                                    var isContainsSelectTag = itemObject.Any(cur => cur.Tag == AllTagsViewModel.externalNavigation.TagsItem.SelectedTag.Tag);
                                    if (isContainsSelectTag)
                                    {
                                        ItemsSource.Add(CreationItem);
                                        SelectedItem = CreationItem;
                                        // Break stops the scan after the record is added, so it
                                        // cannot be added twice.
                                        break;
                                    }
                                }
                            }
                        }
                        catch
                        {
                        }
                    }
                    else
                    {
                        ItemsSource.Add(CreationItem);
                        SelectedItem = CreationItem;
                    }
                }
                else
                {
                    // When creation is cancelled, the selection returns to what it was before
                    // creation began.
                    SelectedItem = selectedBeforeCreationItem;
                }
            }
            else
            {
                SelectedItem = selectedBeforeCreationItem;
            }
            // The base handler runs after this list and its selection have been updated.
            await base.CreationItem_RecordCreationEnd(isCompleted);
        }

        /// <summary>
        /// Switches the view to the empty-state placeholder without changing ItemsSource.
        /// </summary>
        public void ShowDefaultEmptyItem()
        {
            SelectedItem = defaultItem;
        }
    }
}
