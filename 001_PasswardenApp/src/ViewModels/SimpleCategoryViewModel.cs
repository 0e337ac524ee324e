/*
 * Lists the records of one category. Flags decide the source: the current vault, all vaults, or a
 * tag across all vaults; messenger notifications and the tag search set these flags.
 * RetrieveCollection fills the inherited ItemsSource and picks the selected item.
 * CreationItem_RecordCreationEnd decides whether a just-created record joins the list, then passes
 * control to the base class.
 */
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using RpcClientExtended.DataObjects;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace Passwarden.App.ViewModels
{
    public class SimpleCategoryViewModel : InternalCollectionContainer
    {
        private bool isVaultNameVisible;
        private bool isTagSearch;

        /// <summary>
        /// Resolved from MetroLog's default manager on each access, under the VaultViewModel logger
        /// type.
        /// </summary>
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<VaultViewModel>();
        public CategoryType CategoryType { get; set; }
        public string Tag { get; set; }

        public bool IsVaultNameVisible
        {
            get => isVaultNameVisible;
            set => Set(ref isVaultNameVisible, value);
        }
        public bool IsTagSearch
        {
            get => isTagSearch;
            set => Set(ref isTagSearch, value);
        }

        /// <summary>
        /// defaultItem is the placeholder that gets selected when the list is empty. Its empty-grid
        /// view model is given InternalAddNew.
        /// </summary>
        public SimpleCategoryViewModel(CategoryType categoryType)
        {
            CategoryType = categoryType;

            defaultItem = new InternalNavigationItem() { FrameContent = new ItemsSourceEmptyGrid() { DataContext = new ItemsSourceEmptyGridViewModel(InternalAddNew) } };

            messenger.Subscribe(AppMessages.AllVaultsSelected, this, OnAllVaultsSelected);
            messenger.Subscribe(AppMessages.CurrentVaultChanged, this, OnVaultChanged);
        }

        /// <summary>
        /// The source is the all-vault category list when IsVaultNameVisible is set, and the
        /// current category list otherwise; an active tag search replaces either result. A null
        /// result returns before selection, which leaves onPageChangeSelectedItemUUID set for the
        /// next call.
        /// </summary>
        public async override void RetrieveCollection()
        {
            try
            {
                var vaultCollection = IsVaultNameVisible ? (await vaultsService.GetAllVaultsCategoryTypeCollection(CategoryType))?.ToList() : (await vaultsService.GetCategoryTypeCollection(CategoryType))?.ToList();

                if (IsTagSearch)
                    vaultCollection = vaultsService.GetAllVaultsTagCollection(Tag);

                if (vaultCollection == null)
                    return;
                // Above 250 records, ItemsSource is replaced in one step and the PropertyChanged
                // handlers are attached in parallel, which avoids one change notification per Add.
                // For example, 300 records replace ItemsSource, while 40 are appended to the
                // existing collection.
                if (vaultCollection.Count() > 250)
                {
                    ItemsSource = new(vaultCollection);
                    ItemsSource.AsParallel().ForAll(cur => cur.PropertyChanged += Item_PropertyChanged);
                }
                else
                {
                    foreach (var item in vaultCollection)
                    {
                        ItemsSource.Add(item);
                        item.PropertyChanged += Item_PropertyChanged;
                    }
                }
                // Subscribed after filling, so this call's initial adds do not reach
                // ItemsSource_CollectionChanged.
                ItemsSource.CollectionChanged += ItemsSource_CollectionChanged;

                // Selection priority is onPageChangeSelectedItemUUID, then
                // BeforeClearStaticSelectedUUID, then the first record by Title, then defaultItem
                // when the list is empty. For example, with titles "B" and "A" and neither UUID
                // matching, "A" is selected.
                if (onPageChangeSelectedItemUUID != null && ItemsSource.Count > 0)
                {
                    SelectedItem = ItemsSource.FirstOrDefault(cur => cur.UUID == onPageChangeSelectedItemUUID);

                    if (SelectedItem == null)
                    {
                        if (ItemsSource.Count == 0)
                            SelectedItem = defaultItem;
                        else
                            SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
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
                                SelectedItem = defaultItem;
                            else
                                SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                        }
                    }
                    else
                    {
                        if (ItemsSource.Count == 0)
                            SelectedItem = defaultItem;
                        else
                            SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                    }
                }
                // Cleared so that the page-change selection applies to one retrieval only.
                onPageChangeSelectedItemUUID = null;
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// Switching vault returns to the current vault's category list and ends any tag search.
        /// </summary>
        private void OnVaultChanged()
        {
            IsVaultNameVisible = false;
            IsTagSearch = false;
        }
        /// <summary>
        /// IsTagSearch is left unchanged, so an active tag search still takes precedence.
        /// </summary>
        private void OnAllVaultsSelected()
        {
            IsVaultNameVisible = true;
        }
        /// <summary>
        /// Called by the side menu when a tag is chosen (ExternalNavigationViewModel); the next
        /// RetrieveCollection lists that tag's records from every vault.
        /// </summary>
        public void OnTagSearchSelected(string tag)
        {
            IsTagSearch = true;
            Tag = tag;
        }
        /// <summary>
        /// The handler unsubscribes first, so it runs once per creation. The new record joins the
        /// list and is selected only when it matches this category (or the view is AllItems),
        /// creation completed, and it was made in the current vault. Otherwise
        /// selectedBeforeCreationItem is restored; a cancelled creation or one in another vault
        /// does this. The base handler runs last.
        /// </summary>
        public override async Task CreationItem_RecordCreationEnd(bool isCompleted)
        {
            try
            {
                if (CreationItem != null)
                {
                    CreationItem.ViewModel.RecordCreationEnd -= CreationItem_RecordCreationEnd;

                    if (((CreationItem.CategoryType == CategoryType) || CategoryType == CategoryType.AllItems) && isCompleted && vaultsService.CurrentVault == CreationItem.Vault)
                    {
                        ItemsSource.Add(CreationItem);
                        SelectedItem = CreationItem;
                    }
                    else
                        SelectedItem = selectedBeforeCreationItem;
                }
                else
                    SelectedItem = selectedBeforeCreationItem;

                await base.CreationItem_RecordCreationEnd(isCompleted);
            }
            catch (Exception ex)
            {
            }
        }
    }
}
