/*
 * Keeps the app's in-memory list of Vault objects, built from the RpcVault keys of
 * syncService.syncedTypes, and turns sync service and RPC calls into vault, record, invite and
 * permission operations for the UI. Messenger messages drive the lifecycle: login resets the init
 * flag and loads vaults through the sync service, LoadCompleted builds a Vault per named synced
 * vault and loads its invites, and logout or leaving the External shell part clears them. Record
 * queries read the record lists in syncService.syncedTypes and wrap each RecordType in a
 * navigation item with a RecordGridViewModel and a lazy frame. Vaults, CurrentVault and the
 * isRpcVaultsInitialized flag are the shared state. Most mutating methods catch exceptions and
 * return false instead of throwing.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MetroLog;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using System.Windows;

namespace Passwarden.App.AppServices
{
    public class VaultsService : IVaultsService
    {
        private readonly AccountService accountService;
        private readonly IRpcServiceExtended rpcServiceExtended;
        private readonly IMessenger messenger;
        private readonly SyncService syncService;
        private readonly IBlurRequestUIService blurRequestUIService;

        #region Vault Data
        /// <summary>
        /// A logger is fetched from the default log manager on every access; nothing is cached.
        /// </summary>
        private ILogger Logger { get => LogManagerFactory.DefaultLogManager.GetLogger<VaultsService>(); }

        /// <summary>
        /// Order matters: InitializeVaultFromRpcV inserts a default vault at index 0 and appends
        /// every other vault, so Vaults[0] is the default whenever one exists.
        /// </summary>
        public List<Vault> Vaults { get; private set; }

        /// <summary>
        /// Set to the default vault after a build, to null when leaving the External part, and to
        /// Vaults[0] after LeaveVault; GetCategoryTypeCollection reads its VaultUUID.
        /// </summary>
        public Vault CurrentVault { get; set; }

        /// <summary>
        /// When true, cloud-added records are inserted into the current items source whatever vault
        /// they belong to.
        /// </summary>
        public bool IsAllVaultSelected { get; set; }
        #endregion Vault Data

        #region Temp data 
        /// <summary>
        /// Static, so it is shared by all instances; it is only set to true by the first-launch
        /// message handler.
        /// </summary>
        private static bool FirstLaunchImportRequest;
        #endregion Temp data 

        /// <summary>
        /// Static and reassigned by each constructor call from the IoC container; only the error
        /// path of EditMassRecordsRecord uses it.
        /// </summary>
        private static IRequestUIService requestUIService;

        private readonly DashBoardService dashBoard;

        /// <summary>
        /// False after login and after a keychain change, true after a successful
        /// InitVaultsAndRecords; it chooses between VaultsInitialized and VaultsReinitialized and
        /// gates the rebuild when the External part is entered again.
        /// </summary>
        private bool isRpcVaultsInitialized = false;

        /// <summary>
        /// shellNavigationService is not stored; the constructor only subscribes to its PartChanged
        /// event.
        /// </summary>
        public VaultsService(AccountService accountService, 
                             IRpcServiceExtended rpcServiceExtended, 
                             IMessenger messenger, 
                             SyncService syncService,
                             IBlurRequestUIService blurRequestUIService,
                             IShellNavigationService shellNavigationService)
        {
            this.accountService = accountService;
            this.rpcServiceExtended = rpcServiceExtended;
            this.messenger = messenger;
            this.syncService = syncService;
            this.blurRequestUIService = blurRequestUIService;
            Vaults = new List<Vault>();
            // Vaults that arrive from sync after the initial build are added through this handler.
            syncService.NewSyncedVault += SyncService_NewSyncedVault;

            #region Messages subscriptions
            this.messenger.Subscribe<AppMessages>(AppMessages.Login, this, OnLoginMessage);
            this.messenger.Subscribe<AppMessages>(AppMessages.Logout, this, OnLogoutMessage);

            this.messenger.Subscribe<AppMessages>(AppMessages.LoadCompleted, this, OnLoadCompleted);

            // The deactivation timer and a visual cache clear both go to the same lock handler.
            this.messenger.Subscribe<AppMessages>(AppMessages.AppDeactivatingTimer, this, OnAppLock);
            this.messenger.Subscribe<AppMessages>(AppMessages.ClearVisualCache, this, OnAppLock);

            this.messenger.Subscribe<AppMessages>(AppMessages.FirstLaunchEvent, this, OnFirstLaunchEvent);

            this.messenger.Subscribe<AppMessages, string>(AppMessages.VaultLeaved, this, OnVaultLeave);
            // The same CloudRecordAdded key is subscribed twice with different payload types, so a
            // single RecordType and a RecordType[] payload reach different overloads.
            this.messenger.Subscribe<AppMessages, RecordType>(AppMessages.CloudRecordAdded, this, OnCloudRecordAdded);
            this.messenger.Subscribe<AppMessages, RecordType[]>(AppMessages.CloudRecordAdded, this, OnCloudRecordAdded);
            this.messenger.Subscribe<AppMessages, string>(AppMessages.CurrentKeyChainChanged, this, OnKeychainChanged);
            #endregion Messages subscriptions

            shellNavigationService.PartChanged += ShellNavigationService_PartChanged;

            // Resolved once here and kept in the static field for later error reporting.
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            dashBoard = DashBoardService.GetDashBoard();
        }

        /// <summary>
        /// Leaving the External part drops every Vault object and CurrentVault; entering it again
        /// rebuilds them through OnLoadCompleted, but only after an earlier build succeeded.
        /// Because the flag stays true, that rebuild sends VaultsReinitialized. If both parts are
        /// External, only the clearing branch runs.
        /// </summary>
        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            if (prevPart == ShellNavigationPart.External)
            {
                // Each vault's own Clear runs before the list is emptied, so no Vault is dropped
                // without it.
                Vaults.ForEach(cur => cur.Clear());
                Vaults.Clear();
                CurrentVault = null;
            }
            else if (curPart == ShellNavigationPart.External)
            {
                if (isRpcVaultsInitialized)
                {
                    OnLoadCompleted();
                }
            }
        }

        private void OnKeychainChanged(string obj)
        {
            // The next successful build then sends VaultsInitialized instead of
            // VaultsReinitialized.
            isRpcVaultsInitialized = false;
        }

        private void OnFirstLaunchEvent()
        {
            FirstLaunchImportRequest = true;
        }

        #region SyncEvents
        /// <summary>
        /// async void so it can be a messenger callback; exceptions from syncService.OnAppLock are
        /// not caught here.
        /// </summary>
        private async void OnAppLock()
        {
            await syncService.OnAppLock();
        }

        /// <summary>
        /// Vaults with Removed == 2 or with no name are ignored; the Removed check also keeps
        /// InitializeVaultFromRpcV from returning null here. The new Vault is added to Vaults
        /// before CloudVaultAdded carries its UUID.
        /// </summary>
        private void SyncService_NewSyncedVault(RpcVault vault, object args)
        {
            if (vault.Removed != 2 && !string.IsNullOrEmpty(vault.Name))
            {
                var newVault = InitializeVaultFromRpcV(vault);

                messenger.SendEx(AppMessages.CloudVaultAdded, newVault.VaultUUID);
                messenger.SendEx(AppMessages.UpdateTrialServiceCounter);
            }
        }

        private async void OnLoadCompleted()
        {
            // The blur request UI is shown with empty text; InitVaultsAndRecords ends it on
            // success or swaps it for a retry prompt on failure.
            blurRequestUIService.UpdateRequestUIUpdate("");

            await InitVaultsAndRecords();
        }

        /// <summary>
        /// An unknown UUID is ignored without messages; otherwise the vault is cleared, removed and
        /// counters are refreshed. CurrentVault is not changed here.
        /// </summary>
        private void OnVaultLeave(string vaultUUID)
        {
            var vault = Vaults.FirstOrDefault(cur => cur.VaultUUID == vaultUUID);

            if (vault == null)
            {
                return;
            }

            vault.Clear();
            Vaults.Remove(vault);

            messenger.SendEx(AppMessages.UpdateCounters);
        }
        #endregion SyncEvents

        #region Invites

        /// <summary>
        /// Runs on the UI dispatcher because it changes the vault grid view model's invite
        /// collections. A null vault does nothing, and any exception from the RPC call or the view
        /// model is caught and dropped, so the invites keep their earlier state.
        /// </summary>
        public async Task InitVaultInvites(Vault vault)
        {
            await DispatcherHelper.RunAsync(async () =>
            {
                try
                {
                    if (vault != null)
                    {
                        var invitesInfo = await rpcServiceExtended.GetVaultInvites(vault.VaultUUID);
                        // An empty result clears the existing invites first; InitInvites is still
                        // called afterwards with the empty data.
                        if (invitesInfo.Data.Count() == 0)
                        {
                            vault.SelfInternalItem.ViewModel.ClearInvites();
                        }
                        await vault.SelfInternalItem.ViewModel.InitInvites(invitesInfo.Data);
                    }
                }
                catch (Exception e)
                {

                }
            });
        }

        /// <summary>
        /// An unknown vault UUID makes no RPC call.
        /// </summary>
        public async Task InitVaultInvites(string vaultUUID)
        {
            var vault = Vaults.FirstOrDefault(i => i.VaultUUID == vaultUUID);
            if (vault != null)
            {
                await InitVaultInvites(vault);
            }
        }

        #endregion Invites

        #region Init
        /// <summary>
        /// The blur UI is ended after LoadAllVaults returns, whether the load succeeded or its
        /// failure path showed the retry prompt.
        /// </summary>
        private async void OnLoginMessage()
        {
            blurRequestUIService.UpdateRequestUIUpdate("");

            isRpcVaultsInitialized = false;

            blurRequestUIService.UpdateRequestUIUpdate("");

            await LoadAllVaults();

            blurRequestUIService.EndRequestUIUpdate();
        }

        /// <summary>
        /// Every Vault is cleared and the list emptied; CurrentVault and isRpcVaultsInitialized
        /// keep their values.
        /// </summary>
        private void OnLogoutMessage()
        {
            Vaults.ForEach(cur => cur.Clear());
            Vaults.Clear();
        }

        /// <summary>
        /// Returns null for Removed == 2. Otherwise builds a Vault whose owner is the username of
        /// the first partner with PermissionMask 2047, or the current login when there are no
        /// partners or none matches, wraps it in a navigation item and view model, and adds it to
        /// Vaults. There is no check for an existing entry with the same VaultUUID, so two calls
        /// for one vault give two entries.
        /// </summary>
        private Vault InitializeVaultFromRpcV(RpcVault rpcV)
        {
            if (rpcV.Removed == 2)
            {
                return null;
            }
            var newVault = new Vault
            {
                RpcVault = rpcV,
                Name = rpcV.Name,
                AccessType = PermissionMaskHelper.GetAccessTypeFromMask(rpcV.AccountVault.PermissonMask),
                Owner = rpcV.Partners?.FirstOrDefault(cur => cur.PermissionMask == 2047)?.Username ?? accountService.Login,
                PendingActions = new ObservableCollection<User>(),
                Users = new ObservableCollection<User>(),
            };
            // Runs after the initializer so Users and PendingActions already exist when they are
            // filled from the partners.
            newVault.UpdateUsersListFromPartners();

            newVault.SelfInternalItem = new InternalNavigationVaultItem
            {
                Title = newVault.Name,
                Subtitle = newVault.Owner,
                Vault = newVault,
                CreatedDate = rpcV.CreatedDateTime,
                UpdatedDate = rpcV.UpdatedDateTime,
                SyncStatus = rpcV.IsSynced ? SyncStatus.Good : SyncStatus.Bad
            };
            // The view model gets the item created just above and a User for the current login at
            // the vault's access type.
            newVault.SelfInternalItem.ViewModel = new VaultGridViewModel(newVault.SelfInternalItem, new User { AccessType = newVault.AccessType, Email = accountService.Login });
            // Removed 0 shows the edit grid; any other value that reaches here, such as 1, shows
            // the trash grid.
            if (newVault.RpcVault.Removed == 0)
            {
                newVault.SelfInternalItem.SetLazyFrameContent(GridType.Edit);
            }
            else
            {
                newVault.SelfInternalItem.SetLazyFrameContent(GridType.Trash);
            }

            // Keeping the default vault at index 0 is what lets LeaveVault pick Vaults[0] as the
            // next current vault.
            if (newVault.IsDefault)
            {
                Vaults.Insert(0, newVault);
            }
            else
            {
                Vaults.Add(newVault);
            }
            
            return newVault;
        }
        #endregion Init

        #region Record events
        /// <summary>
        /// Acts only when the record belongs to CurrentVault or all vaults are selected. Example: a
        /// record whose category maps to a type other than the one shown in a
        /// SimpleCategoryViewModel is skipped, while an AllItems view accepts it. The item is added
        /// to the parent items source, the dashboard is updated and counters are refreshed.
        /// </summary>
        private void OnCloudRecordAdded(RecordType recordType)
        {
            if (recordType.RpcRecord.VaultUUID == CurrentVault?.VaultUUID || IsAllVaultSelected)
            {
                var nvCategoryType = RecordTypeHelper.InnerTypeToCategoryType(recordType?.InnerType ?? RecordInnerType.InnerUnknown);

                var internalParent = ItemsSourceHelper.GetParentItemsSourceIfExist();
                // The category filter applies only when the current parent is a
                // SimpleCategoryViewModel; with any other parent, or none, the record is added
                // unfiltered.
                if (internalParent is SimpleCategoryViewModel && (internalParent == null
                 || (((SimpleCategoryViewModel)internalParent).CategoryType != nvCategoryType && ((SimpleCategoryViewModel)internalParent).CategoryType != CategoryType.AllItems)))
                {
                    return;
                }

                var parentVault = Vaults.FirstOrDefault(cur => cur.VaultUUID == recordType.RpcRecord.VaultUUID);

                var internalRecordItem = InternalNavigationRecordItemHelper.Create(recordType, parentVault);

                internalRecordItem.SetLazyFrameContent(GridType.View);
                internalRecordItem.ViewModel = new RecordGridViewModel(internalRecordItem);
                ItemsSourceHelper.AddItemToParentItemsSource(internalRecordItem);

                // A failure in the dashboard update is caught and dropped so the counters message
                // below still goes out.
                try
                {
                    var record = recordType.RpcRecord;

                    if (record != null)
                    {
                        dashBoard.OnCloudRecordAdded(record);
                    }
                }
                catch (Exception e)
                {

                }

                messenger.SendEx(AppMessages.UpdateCounters);
            }
        }

        /// <summary>
        /// Same per-record rules as the single-record overload, with continue instead of return;
        /// UpdateCounters is sent once after the loop, even when no record matched.
        /// </summary>
        private void OnCloudRecordAdded(RecordType[] recordTypes)
        {
            foreach (var recordType in recordTypes)
            {
                if (recordType.RpcRecord.VaultUUID == CurrentVault?.VaultUUID || IsAllVaultSelected)
                {
                    var nvCategoryType = RecordTypeHelper.InnerTypeToCategoryType(recordType?.InnerType ?? RecordInnerType.InnerUnknown);

                    var internalParent = ItemsSourceHelper.GetParentItemsSourceIfExist();
                    if (internalParent is SimpleCategoryViewModel && (internalParent == null
                     || (((SimpleCategoryViewModel)internalParent).CategoryType != nvCategoryType && ((SimpleCategoryViewModel)internalParent).CategoryType != CategoryType.AllItems)))
                    {
                        continue;
                    }

                    var parentVault = Vaults.FirstOrDefault(cur => cur.VaultUUID == recordType.RpcRecord.VaultUUID);

                    var internalRecordItem = InternalNavigationRecordItemHelper.Create(recordType, parentVault);
                    internalRecordItem.ViewModel = new RecordGridViewModel(internalRecordItem);
                    internalRecordItem.SetLazyFrameContent(GridType.View);

                    ItemsSourceHelper.AddItemToParentItemsSource(internalRecordItem);

                    try
                    {
                        var record = recordType.RpcRecord;

                        if (record != null)
                        {
                            dashBoard.OnCloudRecordAdded(record);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
            }


            messenger.SendEx(AppMessages.UpdateCounters);
        }

        /// <summary>
        /// Returns null when nothing is synced yet. Task.Run only returns the PLINQ query; the
        /// filtering and item creation run when the caller enumerates the result, order is not
        /// preserved, and each enumeration creates new items and view models.
        /// </summary>
        public async Task<IEnumerable<InternalNavigationVRItem>> GetCategoryTypeCollection(CategoryType categoryType)
        {
            if (syncService.syncedTypes.Count == 0)
            {
                return null;
            }

            // The RpcVault comes from the first Vaults entry whose UUID equals CurrentVault's.
            var zalepa = Vaults.FirstOrDefault(e => e.VaultUUID == CurrentVault.VaultUUID);
            return await Task.Run(() => getRpcVault(syncService.syncedTypes, zalepa.RpcVault).AsParallel()
            .Where(record => {
                if (record.RpcRecord.Removed == 0)
                {
                    // CategoryID is compared with the enum's numeric value, so a categoryType with
                    // value 3 matches records with CategoryID 3; AllItems matches every record
                    // that is not removed.
                    if ((long)record.CategoryID == (int)categoryType || categoryType == CategoryType.AllItems)
                    {
                        return true;
                    }
                }
                return false;
            })
            .Select(record => {
                var newRecord = InternalNavigationRecordItemHelper.Create(record, CurrentVault);
                newRecord.ViewModel = new RecordGridViewModel(newRecord);
                newRecord.SetLazyFrameContent(GridType.View);
                return newRecord;
            }));
        }

        /// <summary>
        /// The trash view has two parts: records with Removed == 1 inside vaults with Removed == 0,
        /// and trashed vaults themselves, shown by their own SelfInternalItem. Records inside a
        /// trashed vault are not listed separately. As in the category query, the work runs when
        /// the result is enumerated, not inside Task.Run.
        /// </summary>
        public async Task<IEnumerable<InternalNavigationVRItem>> GetTrashCollection()
        {
            return await Task.Run(() => {
                var items1 = Vaults.AsParallel().SelectMany<Vault, InternalNavigationVRItem>(vault => 
                    getRpcVault(syncService.syncedTypes, vault.RpcVault)?
                        .Where(record => record.RpcRecord.Removed == 1 && vault.RpcVault.Removed == 0)
                .Select(record => {
                    var newRecord = InternalNavigationRecordItemHelper.Create(record, vault);
                    newRecord.ViewModel = new RecordGridViewModel(newRecord);
                    newRecord.SetLazyFrameContent(GridType.Trash);
                    return newRecord;
                }
                ));
                var items2 = Vaults.AsParallel().Where(vault => vault.RpcVault.Removed == 1)
                .Select<Vault, InternalNavigationVRItem>(vault => vault.SelfInternalItem);
                return items1.Concat(items2);
            });
        }

        /// <summary>
        /// Matches keys by VaultUUID rather than by dictionary lookup, so an RpcVault instance
        /// other than the key object still finds its list; the first match is returned, or null
        /// when none matches.
        /// </summary>
        private List<RecordType> getRpcVault(Dictionary<RpcVault, List<RecordType>> syncedTypes, RpcVault vault) 
        {
            foreach (var obj in syncedTypes)
            {
                if (obj.Key.VaultUUID == vault.VaultUUID)
                {
                    return obj.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Covers every vault with Removed == 0 and applies the same category rule as
        /// GetCategoryTypeCollection, but ties each item to its own vault instead of CurrentVault.
        /// The query is lazy and unordered in the same way.
        /// </summary>
        public async Task<IEnumerable<InternalNavigationVRItem>> GetAllVaultsCategoryTypeCollection(CategoryType categoryType)
        {
            return await Task.Run(() => Vaults.AsParallel()
                .Where(vault => vault.RpcVault.Removed == 0)
                .SelectMany(vault => getRpcVault(syncService.syncedTypes, vault.RpcVault)
               .Where(record => {
                   if (record.RpcRecord.Removed == 0)
                   {
                       if ((long)record.CategoryID == (int)categoryType || categoryType == CategoryType.AllItems)
                       {
                           return true;
                       }
                   }
                   return false;
               })
               .Select(record => {
                   var newRecord = InternalNavigationRecordItemHelper.Create(record, vault);
                   newRecord.ViewModel = new RecordGridViewModel(newRecord);
                   newRecord.SetLazyFrameContent(GridType.View);
                   return newRecord;
               })
            ));
        }

        /// <summary>
        /// Same UUID match as getRpcVault, reading syncService.syncedTypes directly.
        /// </summary>
        private List<RecordType> GetRecordTypes(RpcVault rpcVault)
        {
            foreach (var obj in syncService.syncedTypes)
            {
                if (obj.Key.VaultUUID == rpcVault.VaultUUID)
                {
                    return obj.Value;
                }
            }
            return null;
        }

        /// <summary>
        /// Synchronous scan of live records in live vaults. Each candidate item is built first and
        /// kept only when its record carries the tag. Returns null instead of an empty list when
        /// nothing matches.
        /// </summary>
        public List<InternalNavigationVRItem> GetAllVaultsTagCollection(string Tag)
        {
            var records = new List<InternalNavigationVRItem>();
            var obj = new object();
            foreach (var vault in Vaults)
            {
                if (vault.RpcVault.Removed == 0)
                {
                    var allRpcVault = GetRecordTypes(vault.RpcVault);
                    if (allRpcVault != null)
                    {
                        foreach (var record in allRpcVault)
                        {
                            if (record.RpcRecord.Removed == 0)
                            {
                                var newRecord = InternalNavigationRecordItemHelper.Create(record, vault);
                                // Tag comparison uses string equality, which is case-sensitive:
                                // "Work" does not match "work".
                                if (newRecord?.RecordType?.RpcRecord?.RecordTagsList?.FirstOrDefault(i => i.Tag == Tag) != null)
                                {
                                    newRecord.ViewModel = new RecordGridViewModel(newRecord);
                                    newRecord.SetLazyFrameContent(GridType.View);
                                    records.Add(newRecord);
                                }
                            }
                        }
                    }
                }
            }
            return records.Count == 0 ? null : records;
        }

        /// <summary>
        /// keys holds record UUIDs; List.Contains is linear, so the cost grows with records times
        /// keys. Returns null when nothing matches, and each result has its ProblemIconSource
        /// cleared.
        /// </summary>
        public List<InternalNavigationVRItem> GetProblemsByType(List<string> keys)
        {
            var records = new List<InternalNavigationVRItem>();

            foreach (var vault in Vaults)
            {
                if (vault.RpcVault.Removed == 0)
                {
                    var allRpcVault = GetRecordTypes(vault.RpcVault);

                    if (allRpcVault != null)
                    {
                        foreach (var record in allRpcVault)
                        {
                            if (record.RpcRecord.Removed == 0 && keys.Contains(record.RecordUUID))
                            {
                                var newRecord = InternalNavigationRecordItemHelper.Create(record, vault);
                                newRecord.ProblemIconSource = null;
                                newRecord.ViewModel = new RecordGridViewModel(newRecord);
                                newRecord.SetLazyFrameContent(GridType.View);
                                records.Add(newRecord);
                            }
                        }
                    }
                }
            }
            return records.Count == 0 ? null : records;
        }

        /// <summary>
        /// Sync work is delegated to SyncNewRecord against the vault's RpcVault; any exception
        /// becomes false.
        /// </summary>
        public async Task<bool> CreateRecord(Vault vault, RecordType newRecordType)
        {
            try
            {
                await syncService.SyncNewRecord(newRecordType, vault.RpcVault);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// All records go to one SyncNewMassRecords call for the given vault; any exception becomes
        /// false.
        /// </summary>
        public async Task<bool> ImportRecords(Vault vault, RecordType[] newRecordTypes)
        {
            try
            {
                await syncService.SyncNewMassRecords(newRecordTypes, vault.RpcVault, true);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// newVault is a target vault UUID: when it is non-empty the record is moved from the
        /// item's vault to it, otherwise the edit is synced in place. An empty string behaves like
        /// null.
        /// </summary>
        public async Task<bool> EditRecord(InternalNavigationRecordItem recordItem, RecordType editedRecordType, string newVault = null)
        {
            try
            {
                if (!string.IsNullOrEmpty(newVault))
                {
                    await syncService.MoveRecordToVault(editedRecordType, recordItem.Vault.VaultUUID, newVault);
                }
                else
                {
                    await syncService.SyncRecord(editedRecordType, recordItem.Vault.RpcVault.VaultUUID);
                }

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// A ResponseException returns false quietly; any other exception first ends the shared
        /// request UI with the general RPC error.
        /// </summary>
        public async Task<bool> EditMassRecordsRecord(RecordType[] editedRecordTypes, Vault newVault = null)
        {
            try
            {
                await syncService.MoveMassRecordToVault(editedRecordTypes, newVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch(Exception e)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                return false;
            }
        }

        /// <summary>
        /// The vault UUID is taken from the item's own vault.
        /// </summary>
        public async Task<bool> SoftDeleteRecord(InternalNavigationRecordItem recordItem)
        {
            try
            {
                await syncService.SoftRemoveRecord(recordItem.RecordType, recordItem.Vault.RpcVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the item overload but with the record and vault passed separately.
        /// </summary>
        public async Task<bool> SoftDeleteRecord(RecordType recordType, Vault vault)
        {
            try
            {
                await syncService.SoftRemoveRecord(recordType, vault.RpcVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Restores through the sync service using the item's vault UUID; failures become false.
        /// </summary>
        public async Task<bool> RestoreRecord(InternalNavigationRecordItem recordItem)
        {
            try
            {
                await syncService.RestoreRecord(recordItem.RecordType, recordItem.Vault.RpcVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Records are grouped by their own VaultUUID, one sync call per vault: 3 records in vault
        /// A and 2 in B make two calls. An exception stops the remaining groups, and groups already
        /// restored stay restored.
        /// </summary>
        public async Task<bool> RestoreMassRecord(RecordType[] recordItem)
        {
            try
            {
                foreach (var recordGroup in from i in recordItem
                                            group i by i.RpcRecord.VaultUUID into u
                                            select u)
                {
                    await syncService.RestoreMassRecord(recordGroup.ToArray(), recordGroup.Key);
                }

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Same as the item overload but with an explicit vault.
        /// </summary>
        public async Task<bool> RestoreRecord(RecordType recordType, Vault vault)
        {
            try
            {
                await syncService.RestoreRecord(recordType, vault.RpcVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Permanent removal through the sync service using the item's vault UUID; failures become
        /// false.
        /// </summary>
        public async Task<bool> HardDeleteRecord(InternalNavigationRecordItem recordItem)
        {
            try
            {
                await syncService.HardRemoveRecord(recordItem.RecordType, recordItem.Vault.RpcVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Under 100 records, one batch per vault; at 100 or more, the list is first split by
        /// ChunkRequest.Partition and each part is batched per vault. Each batch's response entries
        /// are paired with the group's records by index, so ddd[i] updates the i-th record of that
        /// group.
        /// </summary>
        public async Task<bool> HardDeleteMassRecords(RecordType[] recordItems)
        {
            if (recordItems.Length < 100)
            {


                try
                {
                    var storageService = SimpleIoc.Default.GetInstance<StorageService>();
                    foreach (var recordGroup in from u in recordItems
                                                group u by u.RpcRecord.VaultUUID into u
                                                select u)
                    {
                        foreach (var q in recordGroup.ToList())
                        {
                            // Records are marked Removed = 2 before the request is sent.
                            q.RpcRecord.Removed = 2;
                        }
                        var ddd = await rpcServiceExtended.HardRemoveMassRecords(recordGroup.Key, recordGroup.ToArray());

                        for (int i = 0; i < recordGroup.ToArray().Length; i++)
                        {
                            // Each local record is updated from its response entry with
                            // MemberClone, and that entry is handed to the storage service's
                            // PerformDataUpdate.
                            recordGroup.ToArray()[i].MemberClone(ddd[i]);
                            storageService.PerformDataUpdate(ddd[i]);
                        }
                    }
                    return true;
                }
                catch (ResponseException exc)
                {
                    return false;
                }
                catch (Exception e)
                {
                    // On a non-response error every record in recordItems, not just the failing
                    // group, is marked unsynced and gets a queued single-record hard remove;
                    // UpdateTrash is sent once per record.
                    foreach (var singleRecord in recordItems)
                    {
                        singleRecord.RpcRecord.IsSynced = false;
                        // The lambda captures the foreach variable, which C# scopes to each
                        // iteration, so each queued action removes its own record.
                        syncService.actionQ.Enqueue(new UnsyncedAction<RecordType>(singleRecord, async () => await rpcServiceExtended.HardRemoveRecord(singleRecord.RpcRecord.VaultUUID, singleRecord)));
                        messenger.SendEx(AppMessages.UpdateTrash);
                    }
                    return false;
                }
            }
            else
            {
                // Example: 250 records give el = 250 / 100 + 1 = 3 for the partition call.
                var el = (recordItems.Length / 100) + 1;
                var part = ChunkRequest.Partition<RecordType>(recordItems.ToList(), el);

                foreach (var p in part)
                {
                    try
                    {
                        var storageService = SimpleIoc.Default.GetInstance<StorageService>();
                        foreach (var recordGroup in from u in p
                                                    group u by u.RpcRecord.VaultUUID into u
                                                    select u)
                        {
                            foreach (var q in recordGroup.ToList())
                            {
                                q.RpcRecord.Removed = 2;
                            }
                            var ddd = await rpcServiceExtended.HardRemoveMassRecords(recordGroup.Key, recordGroup.ToArray());

                            for (int i = 0; i < recordGroup.ToArray().Length; i++)
                            {
                                recordGroup.ToArray()[i].MemberClone(ddd[i]);
                                storageService.PerformDataUpdate(ddd[i]);
                            }
                        }
                    }
                    catch (ResponseException exc)
                    {
                        return false;
                    }
                    catch (Exception e)
                    {
                        // The retry loop covers all of recordItems, including records in chunks
                        // that were already removed.
                        foreach (var singleRecord in recordItems)
                        {
                            singleRecord.RpcRecord.IsSynced = false;
                            syncService.actionQ.Enqueue(new UnsyncedAction<RecordType>(singleRecord, async () => await rpcServiceExtended.HardRemoveRecord(singleRecord.RpcRecord.VaultUUID, singleRecord)));
                            messenger.SendEx(AppMessages.UpdateTrash);
                        }
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Explicit-vault form of HardDeleteRecord; failures become false.
        /// </summary>
        public async Task<bool> HardDeleteRecord(RecordType recordType, Vault vault)
        {
            try
            {
                await syncService.HardRemoveRecord(recordType, vault.RpcVault.VaultUUID);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }
        #endregion Record events

        #region Vault events
        /// <summary>
        /// Uses the account's current key pair when none is passed, and returns false before any
        /// work when the account may not create vaults. The vault is built locally with every
        /// permission, synced, added to Vaults and offered as a record target; then the external
        /// navigation view model leaves its all-items selection. Exceptions other than
        /// ResponseException reach the caller.
        /// </summary>
        public async Task<bool> CreateVault(string name, RpcPasswardenKeyPair keyPair = null, bool isDefault = false)
        {
            keyPair = keyPair ?? accountService.CurrentKeyPair;
            
            if (!accountService.AccountStatus.CanCreateVaults)
            {
                return false;
            }

            try
            {
                RpcVault newVault = syncService.CreateNewLocalVaultWithAccount(keyPair.EncKeyPair.PublicKey,
                    keyPair.KeypairUUID,
                    PermissionMaskHelper.GetMaskForAllPermissions(),
                    name);

                await syncService.SyncVault(newVault);
                var createdVault = InitializeVaultFromRpcV(newVault);
                RecordTypeHelper.AddInternalVaultRecordOption(createdVault);

                messenger.SendEx(AppMessages.VaultAdded, createdVault.VaultUUID);
                var service = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

                service.IsSelcectedAllItemsVault = false;
                service.AllItemsForeground = System.Windows.Media.Brushes.White;
                service.AllItemsIconSource = System.Windows.Application.Current.Resources["AllItemsVaultSideIcon"] as System.Windows.Media.DrawingImage;

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
        }
        /// <summary>
        /// The vault stays in Vaults; only its record-target option is withdrawn after the soft
        /// remove.
        /// </summary>
        public async Task<bool> SoftDeleteVault(Vault vault)
        {
            try
            {
                await syncService.SoftRemoveVault(vault.RpcVault);
                RecordTypeHelper.RemoveInternalVaultRecordOption(vault);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }
        /// <summary>
        /// Restoring puts the record-target option back after the sync call succeeds.
        /// </summary>
        public async Task<bool> RestoreVault(Vault vault)
        {
            try
            {
                await syncService.RestoreVault(vault.RpcVault);
                RecordTypeHelper.AddInternalVaultRecordOption(vault);

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }
        public async Task<bool> HardDeleteVault(Vault vault)
        {
            try
            {

                // The vault stays in Vaults when the server reports no success, and the method
                // returns false.
                if ((await syncService.HardRemoveVault(vault.RpcVault)).Success)
                {
                    Vaults.Remove(vault);
                }
                else
                {
                    return false;
                }
                
                return true;
            }
            catch (ResponseException exc)
            {
                // A ResponseException with code 504 is handled as a local removal: the vault
                // leaves Vaults, is marked unsynced and is removed from storage, and the method
                // returns true; any other code returns false.
                if (exc.ResponseCode == 504)
                {
                    Vaults.Remove(vault);
                    vault.RpcVault.IsSynced = false;
                    SimpleIoc.Default.GetInstance<StorageService>().RemoveVault(vault.RpcVault);
                    return true;
                }
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }

        /// <summary>
        /// Exceptions from syncService.LeaveVault reach the caller. At least one vault must remain
        /// after the removal, since Vaults[0] becomes the current vault.
        /// </summary>
        public async Task<bool> LeaveVault(Vault vault)
        {
            if(!await syncService.LeaveVault(vault.RpcVault))
            {
                return false;
            }

            Vaults.Remove(vault);
            CurrentVault = Vaults[0];
            return true;
        }

        /// <summary>
        /// The local name changes only when the returned vault reports IsSynced; otherwise the
        /// method returns false and the old name stays.
        /// </summary>
        public async Task<bool> ChangeVaultName(Vault vault, string newName)
        {
            try
            {
                var newVault = await syncService.SyncVaultWithNewName(vault.RpcVault, newName);
                if (newVault.IsSynced)
                {
                    vault.Name = newVault.Name;
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (ResponseException exc)
            {
                return false;
            }
            catch (Exception exc)
            {
                return false;
            }
        }
        /// <summary>
        /// Exact, case-sensitive name match; with duplicate names the first in list order wins, and
        /// null means no match.
        /// </summary>
        public Vault Get(string vaultName)
        {
            return Vaults.FirstOrDefault(cur => cur.Name == vaultName);
        }

        /// <summary>
        /// Returns the live list, so callers see later changes and their own changes alter the
        /// service's state.
        /// </summary>
        public List<Vault> GetAll()
        {
            return Vaults;
        }
        #endregion Vaults events
        /// <summary>
        /// Each (email, access type) pair becomes one invite with the mask for that access type,
        /// and all of them go in a single RPC call; an empty array still makes the call.
        /// </summary>
        public async Task<VaultInviteData[]> SendInvitesToUsersFromVault((string, AccessType)[] data, Vault vault)
        {
            var vaultInviteList = new List<VaultInviteData>();
            foreach (var userInfo in data)
            {
                vaultInviteList.Add(new VaultInviteData { InviteeEmail = userInfo.Item1, PermissionMask = PermissionMaskHelper.GetPermissionMaskFromAccessType(userInfo.Item2) });
            }
            var result = await rpcServiceExtended.EditVaultInvites(vaultInviteList.ToArray(), vault.VaultUUID);
            return result.Data; 
        }
        /// <summary>
        /// For any access type other than OWNER the invite's permission is set first, and a failed
        /// change throws before any key work. Then the invite's key pair is fetched and the vault
        /// is connected with the key, the invite ID and that key pair's UUID.
        /// </summary>
        public async Task ConnectSharedVault(int userInviteID, AccessType accessType, Vault vault) //Share completion
        {
            if(accessType != AccessType.OWNER)
            {
              var result = await rpcServiceExtended.ChangePermissionForInvite(userInviteID.ToString(), PermissionMaskHelper.GetPermissionMaskFromAccessType(accessType), vault.VaultUUID);
              if (!result.Success)
              {
                  throw new Exception("Cannot change permission for user");
              }
            }
            var inviteKeyPair = await rpcServiceExtended.GetKeyPairForInvite(userInviteID.ToString());
            var cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();
            // The vault key is re-encrypted for the invite's public key; the owner's own key stays
            // on the local vault.
            var encryptedKey = await cryptoService.GetShareVaultKey(vault.VaultUUID, inviteKeyPair.InvitePublicKey.PublicKey);
            await rpcServiceExtended.ConnectVault(new ConnectVaultData { EncryptedKey = encryptedKey, InviteId = userInviteID, KeyPairID = inviteKeyPair.InvitePublicKey.UUID }, vault.VaultUUID);
        }

        /// <summary>
        /// An unknown vault does nothing. When no user has the invite ID, accessType is null and
        /// GetValueOrDefault passes the AccessType member with numeric value 0.
        /// </summary>
        public async Task ConnectSharedVault(int userInviteID, string vaultUUID) 
        {
            var SelectedVault = Vaults.FirstOrDefault(i => i.VaultUUID == vaultUUID);
            if(SelectedVault == null)
            {
                return;
            }
            var desiredUser = SelectedVault.Users.FirstOrDefault(i => i.UserInviteID == userInviteID);
            AccessType? accessType = desiredUser?.AccessType;
            await ConnectSharedVault(userInviteID, accessType.GetValueOrDefault(), SelectedVault);
        }

        /// <summary>
        /// The user leaves the local Users list only when the server reports success; exceptions
        /// reach the caller.
        /// </summary>
        public async Task<bool> DeleteUserFromVault(User user, Vault vault)
        {
            var result = await syncService.RemovePartnerFromVault(vault.RpcVault, user.UserInviteID);
            if (result.Success)
            {
                vault.Users.Remove(user);
            }
            return result.Success;
        }

        public void ClearData()
        {
            // Same clearing as logout: every vault is cleared and the list emptied.
            OnLogoutMessage();
        }

        /// <summary>
        /// The invite ID is sent as a string; the RPC result is returned unchanged.
        /// </summary>
        public async Task<bool> CancelInviteForUser(User user, string vaultUUID)
        {
            var result = await rpcServiceExtended.RemoveVaultInviteFroUser(user.UserInviteID.ToString(), vaultUUID);
            return result;
        }

        public async Task<VaultInviteData> ResendInviteToUser(User user, string vaultUUID)
        {
            return await rpcServiceExtended.ResendInviteToUser(user.UserInviteID.ToString(), vaultUUID);
        }

        /// <summary>
        /// Always returns true; exceptions reach the caller. When the changed user is the current
        /// login, now OWNER, and the vault is a record target, that option is withdrawn. The users
        /// list is then rebuilt from the partners.
        /// </summary>
        public async Task<bool> ChangePermissionForVaultUser(User user, Vault vault)
        {
            await rpcServiceExtended.ChangePermissionToUserFromVault(vault.RpcVault, user.UserInviteID, PermissionMaskHelper.GetPermissionMaskFromAccessType(user.AccessType));
            // Record options are matched to the vault by string.CompareTo returning 0 against the
            // vault UUID.
            if(user.Email == accountService.Login && RecordTypeHelper.VaultRecordOptions.Any(i => i.Value.CompareTo(vault.VaultUUID) == 0) && user.AccessType == AccessType.OWNER)
            {
                RecordTypeHelper.RemoveInternalVaultRecordOption(vault.VaultUUID);
            }
            vault.UpdateUsersListFromPartners();
            return true;
        }

        /// <summary>
        /// On success the passed user replaces the entry with the same invite ID in Users and in
        /// PendingActions; a replaced entry moves to the end. When no entry matches, Remove(null)
        /// returns false and nothing is added.
        /// </summary>
        public async Task<bool> ChangePermissionForVaultInvite(User user, Vault vault)
        {
            var result = await rpcServiceExtended.ChangePermissionForInvite(user.UserInviteID.ToString(), PermissionMaskHelper.GetPermissionMaskFromAccessType(user.AccessType), vault.VaultUUID);
            if (!result.Success)
            {
                return false;
            }
            User desiredUser = vault.Users.FirstOrDefault(i => i.UserInviteID == user.UserInviteID);
            if (vault.Users.Remove(desiredUser))
            {
                vault.Users.Add(user);
            }

            if (vault.PendingActions.Remove(desiredUser))
            {
                vault.PendingActions.Add(user);
            }
            return true;
        }

        /// <summary>
        /// Looks in Users first and then in PendingActions; returns null when the vault or invite
        /// is not found, and any exception also leaves null.
        /// </summary>
        public string GetUserNameForInvite(int inviteId, string vaultUUID)
        {
            string email = null;
            try
            {
                email = Vaults.FirstOrDefault(i => i.VaultUUID == vaultUUID)?.Users?.FirstOrDefault(j => j.UserInviteID == inviteId)?.Email;
                if (email == null)
                {
                    email = Vaults.FirstOrDefault(i => i.VaultUUID == vaultUUID)?.PendingActions?.FirstOrDefault(j => j.UserInviteID == inviteId)?.Email;
                }
            }
            catch (Exception e)
            {

            }
            return email;
        }

        /// <summary>
        /// Each named synced vault gets a Vault and its invites, then the default vault becomes
        /// current. ElementAt walks the dictionary from the start on every call, so n vaults cost
        /// about n squared steps. Any exception switches to the retry path.
        /// </summary>
        private async Task InitVaultsAndRecords()
        {
            try
            {
                for(int i = 0; i < syncService.syncedTypes.Count; i++)
                {
                    if (!string.IsNullOrEmpty(syncService.syncedTypes.ElementAt(i).Key?.Name))
                    {
                        // A key with Removed == 2 yields null here, and InitVaultInvites ignores
                        // null.
                        var newVault = InitializeVaultFromRpcV(syncService.syncedTypes.ElementAt(i).Key);
                        await InitVaultInvites(newVault);
                    }
                }

                // With no default vault CurrentVault becomes null.
                CurrentVault = Vaults.FirstOrDefault(cur => cur.IsDefault);

                // The flag is read before it is set, so the first successful build after login or
                // a keychain change sends VaultsInitialized and later ones send
                // VaultsReinitialized.
                if (!isRpcVaultsInitialized)
                {
                    messenger.SendEx(AppMessages.VaultsInitialized);
                }
                else
                {
                    messenger.SendEx(AppMessages.VaultsReinitialized);
                }

                isRpcVaultsInitialized = true;

                blurRequestUIService.EndRequestUIUpdate();
            }
            catch (Exception e)
            { 
                BadInitVaultsAndRecords();
            }
        }

        /// <summary>
        /// Shows the general RPC error with a retry action that reopens the blur UI, drops any
        /// vaults added by the failed attempt and runs the build again; a repeat failure shows the
        /// same prompt.
        /// </summary>
        private void BadInitVaultsAndRecords()
        {
            blurRequestUIService.BadRequestUIUpdate(RequestUIHelper.GeneralRpcError,
            async () => {
                blurRequestUIService.UpdateRequestUIUpdate("", true);
                Vaults.ForEach(cur => cur.Clear());
                Vaults.Clear();
                await InitVaultsAndRecords();
            });
        }

        /// <summary>
        /// Any exception from the sync load, of any type, turns into the retry prompt instead of
        /// reaching OnLoginMessage.
        /// </summary>
        private async Task LoadAllVaults()
        {
            try
            {
                await syncService.LoadAllVaults(null);
            }
            catch
            {
                BadLoadAllVaults(); 
            }
        }

        /// <summary>
        /// The retry only repeats the load; Vaults is left as it is.
        /// </summary>
        private void BadLoadAllVaults()
        {
            blurRequestUIService.BadRequestUIUpdate(RequestUIHelper.GeneralRpcError,
            async () => {
                blurRequestUIService.UpdateRequestUIUpdate("", true);
                await LoadAllVaults();
            });
        }
    }
}
