/*
 * Keeps the signed-in user's vaults in step between local storage and the cloud RPC service. The
 * constructor sets up a ten-minute repeating timer, a network-availability handler and messenger
 * subscriptions for logout, keychain change, regeneration and counter updates. LoadAllVaults reads
 * the stored vaults and fetches cloud vaults with their records in pages of 1000. It then pushes
 * locally failed edits and deletions through processLocalChanges, reconciles the two lists,
 * rebuilds record types and saves to storage when something changed. SyncVaultsWithCloud runs a
 * lighter pass of the same steps on a given local list and returns the reconciled array. Shared
 * state includes syncedTypes, syncedVaults and typesSerializer, which loading waits on before it
 * proceeds.
 */
using Flurl.Http;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using NLog;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;

namespace Passwarden.App.AppServices
{
    public partial class SyncService : IDisposable
    {
        public bool isImporting = false;
        /// <summary>
        /// Initial and maximum count are both 1, so at most one caller can hold it at a time.
        /// </summary>
        private SemaphoreSlim syncSemaphore = new SemaphoreSlim(1, 1);
        public Action UpdateTagsAction { get; set; }
        private readonly IMessenger messanger;
        private readonly IRpcServiceExtended  rpcService;
        private readonly SSEService SSEService;
        private readonly StorageService storageService;
        private readonly AccountService accountService;
        private readonly CryptoService cryptoService;
        private DashBoardService dashBoard;
        private NLog.Logger Logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Record types per vault, filled by GenerateRecordTypes. When the cloud fetch fails, its
        /// first key becomes the only cloud vault, and LoadAllVaults fails the load if it is still
        /// empty after generation.
        /// </summary>
        public Dictionary<RpcVault, List<RecordType>> syncedTypes = new Dictionary<RpcVault, List<RecordType>>();
        public List<TagsModelRpc> AllVaultTagsList = new List<TagsModelRpc>();
        public List<TagsModelRpc> VaultTagsList = new List<TagsModelRpc>();
        public List<RecordType> notVaultedTypes = new List<RecordType>();
        public UITypesSerializer typesSerializer = null;
        public Queue<UnsyncedAction> actionQ = new Queue<UnsyncedAction>();
        private static IRequestUIService requestUIService;
        private readonly System.Timers.Timer syncTimer;
        /// <summary>
        /// Set true only at the end of a successful LoadAllVaults and reset to false when that load
        /// throws.
        /// </summary>
        private bool listInitialized;
        /// <summary>
        /// Holds the reconciled local list from LoadAllVaults, assigned before unsynced records are
        /// uploaded.
        /// </summary>
        public RpcVault[] syncedVaults;
        public event SyncVaultAdded NewSyncedVault;
        public SyncService(IMessenger messanger, IRpcServiceExtended rpcService, SSEService SSEService, StorageService storageService, AccountService accountService, CryptoService cryptoService)
        {
            this.messanger = messanger;
            this.rpcService = rpcService;
            this.SSEService = SSEService;
            this.storageService = storageService;
            this.accountService = accountService;
            this.cryptoService = cryptoService;
            syncTimer = new System.Timers.Timer();
            // 10 minutes is 600,000 ms. With AutoReset true below, the timer fires repeatedly
            // rather than once.
            syncTimer.Interval = TimeSpan.FromMinutes(10).TotalMilliseconds;
            syncTimer.Elapsed += onTimerElapsed;
            syncTimer.AutoReset = true;
            // This is a static event, so the handler runs off the UI thread whenever the machine's
            // network availability flips.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            dashBoard = DashBoardService.GetDashBoard();
            // The field is static, so each constructed instance overwrites the value all instances
            // share.
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            // Each subscription registers this instance as recipient, so the handlers run on this
            // object.
            Passwarden.App.Helpers.MessengerExtensions.Subscribe(this.messanger, AppMessages.Logout, this, new Action(OnLogoutMessage), true);
            Passwarden.App.Helpers.MessengerExtensions.Subscribe<AppMessages, string>(this.messanger, AppMessages.CurrentKeyChainChanged, this, new Action<string>(OnKeychainChanged), true);
            Passwarden.App.Helpers.MessengerExtensions.Subscribe(this.messanger, AppMessages.Regenerate, this, new Action(ReGenerate), true);
            Passwarden.App.Helpers.MessengerExtensions.Subscribe(this.messanger, AppMessages.UpdateCounters, this, new Action(UpdateCounters), true);

        }

        /// <summary>
        /// Runs as async void from the Regenerate message, so the sender does not wait for it. If
        /// the cloud pass throws, the exception is dropped and generation continues with the list
        /// as read from storage.
        /// </summary>
        private async void ReGenerate()
        {
            var local_list = storageService.LoadVaultsForUser(accountService.Login);
            try
            {
                local_list = await SyncVaultsWithCloud(local_list);

            }
            catch (Exception ex)
            {

            }
            GenerateRecordTypes(local_list, true, false);
            // Not awaited, so UpdateCounters below can run before the reused-problem regeneration
            // finishes on the thread pool.
            _ = Task.Run(() => { dashBoard.RegenerateReusedProblems(); });
            UpdateCounters();
        }
        /// <summary>
        /// Reacts only when the network comes back. It resolves SSEService from the container
        /// rather than using the injected field, then awaits a full sync.
        /// </summary>
        private async void NetworkChange_NetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
        {
            if (e.IsAvailable)
            {
                SimpleIoc.Default.GetInstance<SSEService>().OnLoginMessage();
                await PerformSync(true);
            }

        }
        /// <summary>
        /// The new keychain id in obj is not passed on; null is given to ClearCache.
        /// </summary>
        private void OnKeychainChanged(string obj)
        {
            storageService.ClearCache(null);
        }

        public async Task OnAppLock()
        {
            await SaveAllData();
        }
        /// <summary>
        /// Compares the stored list with newList position by position, first by vault count, then
        /// by tag count per index. Example: stored vault 0 has 3 tags and new vault 0 has 4, which
        /// returns true. The comparison relies on both arrays using the same vault order.
        /// </summary>
        private bool NeedToSaveTags(RpcVault[] newList)
        {
            var oldList = storageService.LoadVaultsForUser(accountService.Login);
            if (oldList.Length != newList.Length)
                return true;

            try
            {
                for (int i = 0; i < oldList.Length; i++)
                {
                    if (oldList[i].CurrentVaultTagsList.Count != newList[i].CurrentVaultTagsList.Count)
                        return true;
                }

                return false;
            }
            catch (IndexOutOfRangeException ex)
            {
                return true;
            }
            catch (Exception ex)
            {
                return false;
            }

        }
        /// <summary>
        /// Reconciles local_list with the cloud list and returns the resulting local array, which
        /// the caller uses in place of its input.
        /// </summary>
        public async Task<RpcVault[]> SyncVaultsWithCloud(RpcVault[] local_list)
        {
            var emptyCloud = false;
            VaultsResponse cloud_list;
            try
            {
                ulong RevisionId = 1;
                // The request starts from the highest local revision, or from 1 when there are no
                // local vaults. Example: revisions 3, 7 and 5 send 7. A revision above
                // int.MaxValue makes Convert.ToInt32 throw, which lands in the catch like a failed
                // fetch.
                if (local_list.Count() > 0)
                {
                    RevisionId = local_list.OrderByDescending(x => x.RevisionID).First().RevisionID;
                }
                cloud_list = await rpcService.GetVaults("", true, Convert.ToInt32(RevisionId));
            }
            catch (Exception ex)
            {
                // Any fetch failure is handled as an empty cloud list, so the steps below still
                // run on local data.
                cloud_list = new VaultsResponse();
                cloud_list.Vaults = new RpcVault[] { };
            };

            if (cloud_list == null || cloud_list.Vaults?.Length == 0)
            {
                if (emptyCloud)
                {
                    await CreateDefaultVault(true);
                    cloud_list = new VaultsResponse();
                    cloud_list.Vaults = new RpcVault[] { syncedTypes.First().Key };
                }
            }
            else
            {
                // A non-empty cloud list is made to contain a personal vault before
                // reconciliation.
                await checkForPersonal(cloud_list);
            }
            // Every local vault starts unsynced and every cloud vault starts synced before
            // reconciliation. Local vaults still unsynced afterwards are the ones LoadAllVaults
            // requests again.
            Array.ForEach(local_list, i =>
            { i.IsSynced = false; });

            Array.ForEach(cloud_list.Vaults, i =>
            { i.IsSynced = true; });
            await processLocalChanges(local_list);

            // Both arrays are passed by ref, so local_list may be replaced by the reconciled array
            // that is returned.
            processLocalDifference(ref local_list, ref cloud_list);

            return local_list;

        }
        /// <summary>
        /// Full initial load. Any exception resets listInitialized and is rethrown to the caller.
        /// </summary>
        public async Task LoadAllVaults(string keyPairId)
        {
            await OnLoginMessage();
            try
            {
                // Polls every 100 ms with no timeout until typesSerializer is set, so the load
                // cannot continue until it is.
                while (typesSerializer == null)
                {
                    await Task.Delay(100);
                }
                List<RpcVault> unsynced = new List<RpcVault>();
                var emptyBase = false;
                var emptyCloud = false;
                var saveRequired = false;

                var local_list = storageService.LoadVaultsForUser(accountService.Login);

                // A null or empty store sets emptyBase, which forces a save at the end.
                if (local_list == null || local_list.Count() == 0)
                {
                    emptyBase = true;
                    local_list = new RpcVault[] { };
                }

                VaultsResponse cloud_list;
                try
                {
                    ulong RevisionId = 1;
                    if (local_list.Count() > 0)
                    {
                        RevisionId = local_list.OrderByDescending(x => x.RevisionID).First().RevisionID;
                    }
                    var vault_list = await rpcService.GetVaults(keyPairId, false, Convert.ToInt32(RevisionId));
                    foreach (var vault in vault_list.Vaults)
                    {
                        List<VaultRecord> records = new List<VaultRecord>();
                        Dictionary<string, int> additional_params = new Dictionary<string, int>();
                        VaultRecordsResponse vault_records_list = null;
                        var offset = 0;
                        var limit = 1000;
                        // Pages through the records 1000 at a time; a full page means more may
                        // follow. Example: 2500 records take offsets 0, 1000 and 2000, and the
                        // last page of 500 ends the loop. Exactly 1000 records need a second call
                        // that returns 0.
                        while (true)
                        {
                            additional_params.Clear();
                            additional_params.Add("limit", limit);
                            additional_params.Add("offset", offset);
                            vault_records_list = await rpcService.GetVaultRecords(vault.VaultUUID, additional_params);
                            if (vault_records_list.VaultRecords.Count() < limit)
                            {
                                records.AddRange(vault_records_list.VaultRecords);
                                break;
                            }
                            else
                            {
                                offset = offset + vault_records_list.VaultRecords.Count();
                                records.AddRange(vault_records_list.VaultRecords);
                            }
                        }
                        vault.VaultRecords = records.ToArray();
                    }
                    cloud_list = new VaultsResponse() { Vaults = vault_list.Vaults };
                }
                catch (Exception ex)
                {
                    // A failure on the vault list or on any page sets emptyCloud and discards
                    // everything fetched so far.
                    emptyCloud = true;
                    cloud_list = new VaultsResponse();
                    cloud_list.Vaults = new RpcVault[] { };

                };

                if (cloud_list == null || cloud_list.Vaults?.Length == 0)
                {
                    if (emptyCloud)
                    {
                        // With the cloud unreachable, a default vault is created and the first key
                        // of syncedTypes stands in as the only cloud vault. That call throws if
                        // syncedTypes is empty.
                        await CreateDefaultVault(true);
                        cloud_list = new VaultsResponse();
                        cloud_list.Vaults = new RpcVault[] { syncedTypes.First().Key };
                    }
                }
                else
                {
                    await checkForPersonal(cloud_list);
                }
                Array.ForEach(local_list, i =>
                { i.IsSynced = false; });

                Array.ForEach(cloud_list.Vaults, i =>
                { i.IsSynced = true; });
                // A failure while pushing local changes is dropped, so the load goes on with the
                // records still flagged.
                try
                {
                    bool isResult = await processLocalChanges(local_list);

                    saveRequired = isResult || saveRequired;
                }
                catch (Exception ex)
                {

                }

                // processLocalDifference is the left operand so it always runs; with saveRequired
                // on the left, a true value would short-circuit it away.
                saveRequired = processLocalDifference(ref local_list, ref cloud_list) || saveRequired;

                syncedVaults = local_list;

                // Only paid users with a reachable cloud upload unsynced records. A failed upload
                // call throws out of the whole load.
                if (accountService.AccountStatus.IsPaidUser && !emptyCloud)
                {
                    var res = await loadLocalRecordsToCloud(local_list);
                    saveRequired = saveRequired || res;
                }
                if (!emptyCloud)
                {
                    // Vaults left unsynced after reconciliation are collected only when the cloud
                    // answered.
                    unsynced.AddRange(local_list.Where(i => !i.IsSynced));
                }
                if (unsynced.Count() > 0)
                {
                    // Requests each unsynced vault again by UUID and revision in parallel, and a
                    // failed request leaves that vault flagged unsynced.
                    unsynced.AsParallel().ForAll(async i =>
                    {
                        try
                        {
                            i = await rpcService.GetSingleVault(i.VaultUUID, true, (int)i.RevisionID);
                        }
                        catch (Exception ex)
                        {
                            i.IsSynced = false;
                        };
                    });
                }

                if (typesSerializer == null)
                {
                    await Task.Delay(200);
                }
                // When the cloud was unreachable, every local vault and record is flagged
                // unsynced. A later loadLocalRecordsToCloud pass will then select every record.
                if (emptyCloud)
                {
                    Array.ForEach(local_list, i =>
                    {
                        i.IsSynced = false;
                        Array.ForEach(i.VaultRecords, j => { j.IsSynced = false; });
                    });
                }

                GenerateRecordTypes(local_list, true, true);

                // Writes to storage when vaults were refetched, the store was empty, a step
                // reported changes, or tag counts differ from what is stored.
                if (unsynced.Count() > 0 || emptyBase || saveRequired || NeedToSaveTags(local_list))
                {
                    storageService.SaveVaultsForUser(accountService.Login, local_list);
                }

                // No record types after generation counts as a failed load and goes through the
                // catch below.
                if (syncedTypes.Count() == 0)
                {
                    throw new Exception("Not loaded");
                }

                // LoadCompleted is sent only after generation and any save have finished.
                messanger.SendEx(AppMessages.LoadCompleted);
                listInitialized = true;
            }
            catch (Exception ex)
            {
                listInitialized = false;
                throw ex;
            }
        }

        /// <summary>
        /// Collects unsynced records from all vaults and sends them in one call per vault UUID.
        /// Returns true when anything was sent. A call that throws stops the loop, leaving that
        /// group and later groups unsynced.
        /// </summary>
        private async Task<bool> loadLocalRecordsToCloud(RpcVault[] local_list)
        {
            List<VaultRecord> EditRecordsList = new List<VaultRecord>();
            foreach (var i in local_list)
            {
                foreach (var j in i.VaultRecords)
                {
                    if (!j.IsSynced)
                    {
                        // Records are sent in one call per vault and marked synced once that
                        // call has gone through.
                        EditRecordsList.Add(j);
                    }
                }
            }
            if (EditRecordsList.Count() > 0)
            {
                foreach (var recordGroup in EditRecordsList.GroupBy(i => i.VaultUUID))
                {
                    await rpcService.EditMassRpcRecords(recordGroup.Select(i => i).ToArray());
                    foreach (var record in recordGroup)
                    {
                        record.IsSynced = true;
                    }
                }
                return true;
            }
            return false;
        }
        private int generateRecordTypesDebounce = 0;

        /// <summary>
        /// Mutates cloud_list in place, appending a newly created default vault when none of the
        /// cloud vaults is personal.
        /// </summary>
        private async Task checkForPersonal(VaultsResponse cloud_list)
        {
            if (!cloud_list.Vaults.Any(i => i.IsPersonal))
            {
                var newVault = await CreateDefaultVault(false);
                cloud_list.Vaults = cloud_list.Vaults.Append(newVault).ToArray();
            }
        }

        /// <summary>
        /// Re-sends records that failed to store earlier, vault by vault, skipping vaults whose
        /// Removed value is 2. Each flagged record is routed by its Removed value: 0 means edit, 1
        /// means soft delete, 2 means hard remove. Any other value is cleared at once. Returns true
        /// when any flagged record was found or edits were sent.
        /// </summary>
        private async Task<bool> processLocalChanges(RpcVault[] local_list)
        {
            var res = false;
            List<VaultRecord> EditRecordsList = new List<VaultRecord>();
            List<VaultRecord> SoftDeletedRecordsList = new List<VaultRecord>();
            List<VaultRecord> HardRemovedRecordsList = new List<VaultRecord>();
            for (var i = 0; i < local_list.Length; i++)
            {
                if (local_list[i].Removed == 2)
                    continue;
                // The three lists are reused for every vault, so they are emptied before each one.
                EditRecordsList.Clear();
                SoftDeletedRecordsList.Clear();
                HardRemovedRecordsList.Clear();
                // A vault with a null record array is skipped through the ?? false fallback.
                if (local_list[i].VaultRecords?.Any(j => j.StoredWithError) ?? false)
                {
                    for (var j = 0; j < local_list[i].VaultRecords.Length; j++)
                    {
                        if (local_list[i].VaultRecords[j].StoredWithError)
                        {
                            try
                            {
                                switch (local_list[i].VaultRecords[j].Removed)
                                {
                                    case 0:
                                        EditRecordsList.Add(local_list[i].VaultRecords[j]);
                                        break;
                                    case 1:
                                        SoftDeletedRecordsList.Add(local_list[i].VaultRecords[j]);
                                        break;
                                    case 2:
                                        HardRemovedRecordsList.Add(local_list[i].VaultRecords[j]);
                                        break;
                                    default:
                                        local_list[i].VaultRecords[j].StoredWithError = false;
                                        local_list[i].VaultRecords[j].IsSynced = true;
                                        break;
                                }
                                // A queued record is marked as stored and synced only after its
                                // call below succeeds.
                                res = true;
                            }
                            catch (Exception ex)
                            {
                                local_list[i].VaultRecords[j].StoredWithError = true;
                                local_list[i].VaultRecords[j].IsSynced = false;
                            };

                        }
                    }
                }
                if (EditRecordsList.Count > 0)
                {
                    foreach (var recordGroup in EditRecordsList.GroupBy(u => u.VaultUUID, u => u))
                    {
                        // Groups under 100 records go in one call, and a failure there propagates
                        // out and stops the remaining vaults.
                        if (recordGroup.Count() < 100)
                        {
                            await rpcService.EditMassRpcRecord(recordGroup.ToArray(), recordGroup.Key);
                            MarkStored(recordGroup);
                        }
                        else
                        {
                            // Example: 100 records give 100/100+1 = 2 partitions, and 250 give 3.
                            // A failed partition is dropped and its records keep their error flag
                            // for a later pass.
                            var partitions = recordGroup.Count() / 100 + 1;
                            var recordsPartitioned = Passwarden.App.Helpers.ChunkRequest.Partition(recordGroup.ToList(), partitions);
                            foreach (var recordGroupPartition in recordsPartitioned)
                            {
                                try
                                {
                                    await rpcService.EditMassRpcRecord(recordGroupPartition.ToArray(), recordGroup.Key);
                                    MarkStored(recordGroupPartition.ToArray());
                                }
                                catch (System.Exception ex)
                                {

                                }

                            }
                        }
                    }
                    // Vault counters are refreshed after edits only; the deletion branches below
                    // send no refresh.
                    messanger.SendEx(AppMessages.RefreshVaultsCounters);
                    res = true;
                }

                if (SoftDeletedRecordsList.Count > 0)
                {
                    foreach (var recordGroup in SoftDeletedRecordsList.GroupBy(u => u.VaultUUID, u => u))
                    {
                        // Follows the same size split as edits: under 100 in one call, larger
                        // groups in count/100+1 partitions whose failures are dropped.
                        if (recordGroup.Count() < 100)
                        {
                            await rpcService.MassSoftRemoveRecord(recordGroup.Key, recordGroup.ToArray());
                            MarkStored(recordGroup);

                        }
                        else
                        {
                            var partitions = recordGroup.Count() / 100 + 1;
                            var recordsAdded = Passwarden.App.Helpers.ChunkRequest.Partition(recordGroup.ToList(), partitions);
                            foreach (var recordGroupPartition in recordsAdded)
                            {
                                try
                                {
                                    await rpcService.MassSoftRemoveRecord(recordGroup.Key, recordGroupPartition.ToArray());
                                    MarkStored(recordGroupPartition.ToArray());
                                }
                                catch (System.Exception ex)
                                {

                                }

                            }
                        }
                    }
                }
                if (HardRemovedRecordsList.Count > 0)
                {
                    foreach (var recordGroup in HardRemovedRecordsList.GroupBy(u => u.VaultUUID, u => u))
                    {
                        // Hard removal uses the same split and failure handling as the soft-delete
                        // branch.
                        if (recordGroup.Count() < 100)
                        {
                            await rpcService.MassHardRemoveRecord(recordGroup.Key, recordGroup.ToArray());
                            MarkStored(recordGroup);
                        }
                        else
                        {
                            var partitions = recordGroup.Count() / 100 + 1;
                            var recordsAdded = Passwarden.App.Helpers.ChunkRequest.Partition(recordGroup.ToList(), partitions);
                            foreach (var recordGroupPartition in recordsAdded)
                            {
                                try
                                {
                                    await rpcService.MassHardRemoveRecord(recordGroup.Key, recordGroupPartition.ToArray());
                                    MarkStored(recordGroupPartition.ToArray());
                                }
                                catch (System.Exception ex)
                                {

                                }
                            }
                        }
                    }
                }

            }
            return res;
        }

        /// <summary>
        /// Clears the error flag and marks each record synced. It is called only after the call
        /// covering those records has returned.
        /// </summary>
        private static void MarkStored(IEnumerable<VaultRecord> records)
        {
            foreach (var record in records)
            {
                record.StoredWithError = false;
                record.IsSynced = true;
            }
        }

    }
}
