/*
 * Base view model for a navigation list of vault records: it holds an observable list of items
 * plus the selected one, and keeps the selection consistent as items are added, removed or moved
 * to trash. A static constructor resolves the shared services from SimpleIoc. Each instance also
 * subscribes to shell part changes. When the shell leaves the External part, an instance records
 * the selected UUID, autosaves a record being edited, clears its list and, unless it is static,
 * unsubscribes. Adding a record builds a CreationItem, opens it for editing and selects it.
 * Subclasses fill the list through RetrieveCollection.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.Models.Import;
using Passwarden.App.Views;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;

namespace Passwarden.App.ViewModels
{
    public abstract class InternalCollectionContainer : ViewModelBase
    {
        /// <summary>
        /// Shared by every instance and assigned once, in the static constructor.
        /// </summary>
        protected static IVaultsService vaultsService;
        protected static IMessenger messenger;
        protected static SyncService syncService;
        protected static ITrialService trialService;
        public static IOnBoardingService OnBoardingService { get; }
        protected static IShellNavigationService shellNavigationService;
        private readonly DashBoardService dashBoard;
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<InternalCollectionContainer>();

        /// <summary>
        /// Fallback selection used when the list becomes empty. New items replace it just as if
        /// nothing were selected.
        /// </summary>
        protected InternalNavigationItem defaultItem;

        /// <summary>
        /// Captured only when no CreationItem exists yet, so repeated adds keep the selection from
        /// before the first add.
        /// </summary>
        protected InternalNavigationItem selectedBeforeCreationItem;
        public string onPageChangeSelectedItemUUID;
        /// <summary>
        /// The unsaved record being created. The SelectedItem setter drops it as soon as anything
        /// else is selected, including null.
        /// </summary>
        public InternalNavigationRecordItem CreationItem { get; protected set; } = null;
        /// <summary>
        /// When true, the instance stays subscribed to navigation and messages after its list is
        /// cleared.
        /// </summary>
        protected bool isStaticViewModel = false;
        private ObservableCollection<InternalNavigationVRItem> itemsSource;
        public ObservableCollection<InternalNavigationVRItem> ItemsSource
        {
            get => itemsSource;
            set { Set(ref itemsSource, value); }
        }
        protected InternalNavigationItem selectedItem;
        public InternalNavigationItem SelectedItem
        {
            get => selectedItem;
            // Set runs before the comparison, so selecting CreationItem itself keeps it alive.
            set
            {
                Set(ref selectedItem, value);
                if (selectedItem != CreationItem)
                    CreationItem = null;
            }
        }

        /// <summary>
        /// Holds only the first UUID saved after each return to External, guarded by the flag
        /// below.
        /// </summary>
        public static string BeforeClearStaticSelectedUUID { get; private set; }
        private static bool isBeforeClearStaticSelectedUUIDFound = false;

        /// <summary>
        /// Runs on first use of the type, so every service must already be registered in SimpleIoc
        /// by then.
        /// </summary>
        static InternalCollectionContainer()
        {
            vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
            OnBoardingService = SimpleIoc.Default.GetInstance<IOnBoardingService>();
            shellNavigationService = SimpleIoc.Default.GetInstance<IShellNavigationService>();
            shellNavigationService.BeforePartChanged += StaticShellNavigationService_BeforePartChanged;
        }

        public InternalCollectionContainer()
        {
            ItemsSource = new ObservableCollection<InternalNavigationVRItem>();
            shellNavigationService.BeforePartChanged += ShellNavigationService_BeforePartChanged;
            dashBoard = DashBoardService.GetDashBoard();
        }

        private async void ShellNavigationService_BeforePartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            // Order matters here: the UUID must be saved and the edit autosaved while SelectedItem
            // is still set, because ClearCollection sets it to null.
            if (prevPart == ShellNavigationPart.External)
            {
                //this go before clear
                SaveStaticUUID();

                //autosave for edit record
                if (SelectedItem is InternalNavigationRecordItem item
                    && item.GridType == GridType.Edit)
                {
                    // Set before saving so that the onboarding finish dialog is suppressed for
                    // this autosave.
                    if (OnBoardingService.IsExampleRecordCreationInProgress)
                        OnBoardingService.PreventFinishDialog = true;
                    await item.ViewModel.SaveEditInternal(false);
                }
                ClearCollection();

                if (!isStaticViewModel)
                {
                    shellNavigationService.BeforePartChanged -= ShellNavigationService_BeforePartChanged;
                    messenger.Unregister(this);
                }
            }
        }
        /// <summary>
        /// Re-arms SaveStaticUUID whenever the shell enters External, so the next departure records
        /// a fresh UUID.
        /// </summary>
        private static void StaticShellNavigationService_BeforePartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            if (curPart == ShellNavigationPart.External)
                isBeforeClearStaticSelectedUUIDFound = false;
        }

        /// <summary>
        /// Returns false only when the dialog is closed without a choice, which makes the caller
        /// abort. Save and Discard both return true after switching the record back to View.
        /// </summary>
        public async Task<bool> BeforeSelectedChanged()
        {
            if (SelectedItem is InternalNavigationRecordItem item
                && item.GridType == GridType.Edit)
            {
                ModalDialog modalDialog = new ModalDialog(
                    "CANCEL_SAVING_RECORD_ALERT_DESKTOP".GetLocalizedString(),
                    "",
                    "SAVE".GetLocalizedString(),
                    true,
                    "DISCARD".GetLocalizedString());

                await modalDialog.ShowAsync();

                if (modalDialog.ResultObject == null || modalDialog.ResultObject.Result == null)
                    return false;

                // A true result means Save was chosen. A false result discards the edit by not
                // saving.
                if ((bool)modalDialog.ResultObject.Result)
                    await item.ViewModel.SaveEditInternal(false);

                item.SetForceFrameContent(GridType.View);
            }
            return true;
        }
        public void SaveStaticUUID()
        {
            if (isBeforeClearStaticSelectedUUIDFound)
                return;
            // Records the UUID only from the instance that ItemsSourceHelper reports as the parent
            // items source.
            if (ItemsSourceHelper.GetParentItemsSourceIfExist() == this
                && SelectedItem is InternalNavigationVRItem item)
            {
                BeforeClearStaticSelectedUUID = item.UUID;
                isBeforeClearStaticSelectedUUIDFound = true;
            }
        }
        /// <summary>
        /// Unhooks item and collection handlers, clears every item, then resets the selection. Any
        /// exception is swallowed, so a partial clear can go unnoticed.
        /// </summary>
        public virtual void ClearCollection()
        {
            try
            {
                if (ItemsSource is object)
                {
                    if (ItemsSource.Count > 0)
                    {
                        //we may clean selected at insert, it's needed for left pannel when insert new record
                        //not set unecessary connume memory and not set null to send event to pages watchers
                        if (SelectedItem != null
                            && SelectedItem != defaultItem
                            && SelectedItem is InternalNavigationVRItem)
                            onPageChangeSelectedItemUUID = (SelectedItem as InternalNavigationVRItem).UUID;

                        // Handlers are removed per item here because ItemsSource.Clear raises a
                        // Reset event. That event carries neither NewItems nor OldItems, so
                        // ItemsSource_CollectionChanged would unhook nothing.
                        foreach (var item in ItemsSource)
                        {
                            item.Clear();
                            item.PropertyChanged -= Item_PropertyChanged;
                        }
                        ItemsSource.Clear();
                    }
                    ItemsSource.CollectionChanged -= ItemsSource_CollectionChanged;
                }

                selectedBeforeCreationItem = null;
                // Setting null also discards CreationItem through the setter.
                SelectedItem = null;
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Only the first element of NewItems or OldItems is handled. Adding a record hooks its
        /// PropertyChanged and selects it when nothing, or only defaultItem, is selected. Removing
        /// one selects defaultItem if the list is now empty. Otherwise it selects the item whose
        /// Title sorts first, for example "Bank" over "Mail".
        /// </summary>
        protected void ItemsSource_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                if (e.NewItems[0] is InternalNavigationRecordItem newItem)
                {
                    newItem.PropertyChanged += Item_PropertyChanged;
                    if (SelectedItem == null || SelectedItem == defaultItem)
                    {
                        SelectedItem = newItem;
                    }
                }
            }
            else if (e.OldItems != null)
            {
                if (e.OldItems[0] is InternalNavigationRecordItem oldItem)
                {
                    oldItem.PropertyChanged -= Item_PropertyChanged;
                }
                if (ItemsSource.Count == 0)
                {
                    SelectedItem = defaultItem;
                }
                else if (ItemsSource.Count > 0)
                {
                    // This reselects even when the removed item was not the selected one.
                    SelectedItem = ItemsSource.OrderBy(cur => cur.Title).FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Moving a record to trash removes it, which in turn runs the removal branch of
        /// ItemsSource_CollectionChanged and picks a new selection.
        /// </summary>
        protected void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsTrash")
            {
                if (sender is InternalNavigationRecordItem item
                    && item.IsTrash)
                {
                    ItemsSource.Remove(item);
                }
            }
        }

        /// <summary>
        /// Subclasses populate ItemsSource.
        /// </summary>
        public abstract void RetrieveCollection();

        /// <summary>
        /// A new command is built on each property read. The add proceeds only if
        /// BeforeSelectedChanged allows it.
        /// </summary>
        public RelayCommand<RecordInnerType> AddNewCommand => new RelayCommand<RecordInnerType>(async (recordInnerType) =>
        {
            if (await BeforeSelectedChanged())
                await InternalAddNew(recordInnerType);
        });
        /// <summary>
        /// Vault and ImportMaster only show their dialogs. Every other type creates a local record
        /// and opens it for editing.
        /// </summary>
        public async Task InternalAddNew(RecordInnerType recordInnerType)
        {
            if (recordInnerType == RecordInnerType.Vault)
            {
                var res = await new AddVaultDialog().ShowAsync();
            }
            else if (recordInnerType == RecordInnerType.ImportMaster)
            {
                var res = await new ImportMasterDialog().ShowAsync();
            }
            else
            {
                if (CreationItem == null)
                    selectedBeforeCreationItem = SelectedItem;

                // The enum value is passed as the integer record type.
                RecordType record = syncService.CreateNewLocalRecord(vaultsService.CurrentVault.RpcVault, (int)recordInnerType);
                // For owned vaults, component 1 receives the UUID of the default vault, or null
                // when no vault is marked default.
                if (vaultsService.CurrentVault.AccessType == AccessType.OWNER)
                    record.RecordComponents[1].Value = vaultsService.Vaults.FirstOrDefault(cur => cur.IsDefault)?.VaultUUID;


                CreationItem = new InternalNavigationRecordItem()
                {
                    IconSource = IconsHelper.GetDrawingImage(record.IconKey),
                    RecordType = record,
                    SyncStatus = SyncStatus.Good
                };
                // The title comes from component 0 after SetTitle fills it, so that component's
                // Value must be non-null here.
                ImportBase.SetTitle(CreationItem.RecordType, null);
                CreationItem.Title = CreationItem.RecordType.RecordComponents[0].Value.ToString();
                CreationItem.ViewModel = new RecordGridViewModel(CreationItem);
                CreationItem.ViewModel.RecordCreationEnd += CreationItem_RecordCreationEnd;
                // Editing starts before selection so that the item is already in edit mode when it
                // appears.
                CreationItem.ViewModel.StartEditCommand.Execute(true);
                SelectedItem = CreationItem;
            }
        }

        /// <summary>
        /// Informs onboarding of the outcome first, then discards the creation item.
        /// </summary>
        public virtual async Task CreationItem_RecordCreationEnd(bool isCompleted)
        {
            if (OnBoardingService.IsExampleRecordCreationInProgress)
                await OnBoardingService.ExampleRecordCreationEnd(isCompleted);
            CreationItem = null;
        }
    }
}
