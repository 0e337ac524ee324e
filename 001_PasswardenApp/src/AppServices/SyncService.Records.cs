/*
 * Keeps the in-memory vault-to-records map (syncedTypes) in line with the server and local
 * storage. Server events about changed, created or soft-deleted records are applied by fetching
 * each record again, decrypting its payload and refilling the matching RecordType, with UI-bound
 * work run through the dispatcher. Both event handlers serialize on syncSemaphore, and in their
 * finally block they call ReGenerate and then release the semaphore. Record moves, local record
 * and vault creation, and single or bulk soft removal also edit syncedTypes. When a server call
 * fails, an UnsyncedAction goes into actionQ so the call can be retried later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Handles data sync
    /// </summary>
    public partial class SyncService : IDisposable
    {
        private async Task OnUpdateRecordsEvent(RecordsListSoftDeletedEvent obj)
        {
            // Events for a vault that is not loaded in syncedTypes are dropped here, before the
            // semaphore is taken.
            var vaultToSync = syncedTypes.Keys.FirstOrDefault(i => i.VaultUUID == obj.VaultUUID);

            if (vaultToSync == null) return;

            try
            {
                // The semaphore is held until the finally block, so only one event handler changes
                // syncedTypes at a time.
                await syncSemaphore.WaitAsync();

                if (obj.UpdatedUUID != null && obj.UpdatedUUID.Count()>0 )
                {
                    // Where is deferred, so the filter runs again against the current list at
                    // Count() and at each foreach.
                    var updatedRecord = syncedTypes[vaultToSync].Where(i => obj.UpdatedUUID.Contains(i.RecordUUID));

                    if (updatedRecord != null && updatedRecord.Count()>0) {
                                // All matching records are refreshed in one delegate. A failure on
                                // one record queues a retry fetch for it and then moves on to the
                                // next record.
                                Func<Task> refreshAll = async () =>
                                {
                                    foreach (var item in updatedRecord)
                                    {
                                        try
                                        {
                                            item.RpcRecord = await rpcService.GetSingleRpcRecord(obj.VaultUUID, item.RecordUUID);
                                            RecordTypeHelper.FillValuesFromJObject(item, cryptoService.DecryptEncodedString(item.RpcRecord.PayLoad, item.RpcRecord.VaultUUID));
                                            item.RpcRecord.IsSynced = true;
                                            item.DataUpdated?.Invoke();
                                        }
                                        catch (System.Exception)
                                        {
                                            actionQ.Enqueue(new UnsyncedAction<VaultRecord>(
                                                item.RpcRecord, async () =>
                                                {
                                                    return await rpcService.GetSingleRpcRecord(obj.VaultUUID, item.RecordUUID);
                                                }));
                                        }
                                    }
                                };
                                // The dispatcher call only starts the lambda, which returns a Task
                                // at its first await. Capturing that Task and awaiting it makes
                                // the handler wait until every record has been refreshed.
                                Task refresh = null;
                                await GalaSoft.MvvmLight.Threading.DispatcherHelper.RunAsync(() => refresh = refreshAll());
                                await refresh;
                    }
                }
            }
            finally
            {
                // Runs even when nothing matched or a step threw, so derived views are always
                // rebuilt before the next handler gets the semaphore.
                ReGenerate();
                syncSemaphore.Release();
            }
        }	  
        /// <summary>
        /// Handles updated IDs one record at a time and also adds records the server reports as
        /// created. Unlike the soft-delete handler, each updated record gets its own dispatcher
        /// call and its own RegenerateRecord.
        /// </summary>
        private async Task OnUpdateRecordsEvent(RecordsListChangedEvent obj)
        {
            var vaultToSync = syncedTypes.Keys.FirstOrDefault(i => i.VaultUUID == obj.VaultUUID);

            if (vaultToSync == null) return;

            try
            {
                
                await syncSemaphore.WaitAsync();

                if (obj.UpdatedIds!=null && obj.UpdatedIds.Count()> 0)
                {
                    var updatedRecord = syncedTypes[vaultToSync].Where(i => obj.UpdatedIds.Contains(i.RecordUUID));

                    if (updatedRecord != null && updatedRecord.Count() > 0)
                    {
                        foreach (var item in updatedRecord)
                        {
                            try
                            {
                                // Each record has its own try, so an exception from its awaited
                                // refresh is caught here, queues a retry fetch, and does not stop
                                // the remaining records.
                                Func<Task> refreshOne = async () =>
                                {
                                    // The code after this await, including FillValuesFromJObject,
                                    // DataUpdated and RegenerateRecord, continues on the UI thread.
                                    item.RpcRecord = await rpcService.GetSingleRpcRecord(obj.VaultUUID, item.RecordUUID);
                                    RecordTypeHelper.FillValuesFromJObject(item, cryptoService.DecryptEncodedString(item.RpcRecord.PayLoad, item.RpcRecord.VaultUUID));
                                    item.DataUpdated?.Invoke();
                                    RegenerateRecord(item);
                                };
                                Task refresh = null;
                                await GalaSoft.MvvmLight.Threading.DispatcherHelper.RunAsync(() => refresh = refreshOne());
                                await refresh;
                            }
                            catch (System.Exception)
                            {
                                actionQ.Enqueue(new UnsyncedAction<VaultRecord>(
                                    item.RpcRecord, async () =>
                                    {
                                        return await rpcService.GetSingleRpcRecord(obj.VaultUUID, item.RecordUUID);
                                    }));
                            }
                        }
                    }
                }

                // Created records are fetched and added outside the dispatcher, inside the same
                // semaphore hold.
                if (obj.CreatedIds != null && obj.CreatedIds.Count() > 0)
                {
                    var createdRecords = obj.CreatedIds;
                    foreach (var item in createdRecords)
                    {
                        try
                        {
                            var newRecord = await rpcService.GetSingleRpcRecord(obj.VaultUUID, item);
                            // The decrypted payload is JSON whose integer "record_type" field
                            // selects which RecordType copy GetRecordCopyById builds.
                            var newRecordJson = JObject.Parse(cryptoService.DecryptEncodedString(newRecord.PayLoad, newRecord.VaultUUID));
                            int id = newRecordJson.Value<int>("record_type");
                            syncedTypes[vaultToSync].Add(RecordTypeHelper.GetRecordCopyById(vaultToSync.VaultUUID, id, newRecord));
                            // Last() is the record appended on the line above, because List.Add
                            // puts it at the end.
                            RecordTypeHelper.FillValuesFromJObject(syncedTypes[vaultToSync].Last(), newRecordJson);
                            syncedTypes[vaultToSync].Last().DataUpdated?.Invoke();
                            messanger.SendEx<AppMessages, RecordType>(AppMessages.CloudRecordAdded, syncedTypes[vaultToSync].Last());
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            finally
            {
                ReGenerate();
                syncSemaphore.Release();
            }
        }

        /// <summary>
        /// Being async void, it cannot report errors to a caller, so any exception ends it quietly.
        /// It reloads the user's vaults, runs SyncVaultAfterDelete on the one matching VaultUUID,
        /// saves it, reloads again and rebuilds the record types.
        /// </summary>
        private async void SyncVault(string VaultUUID)
        {
            try
            {
                var vaults = storageService.LoadVaultsForUser(accountService.Login);
                var localVault = vaults.FirstOrDefault(i => i.VaultUUID == VaultUUID);

                if (localVault != null)
                {
                    localVault = await SyncVaultAfterDelete(localVault, null);
                    storageService.SaveSingleVaultForUser(null, localVault);
                    vaults = storageService.LoadVaultsForUser(accountService.Login);
                    GenerateRecordTypes(vaults, true, false);
                }
            }
            catch (System.Exception)
            {
                return;
            }
        }
        /// <summary>
        /// A synced record is moved on the server under a new UUID. On success the local copies are
        /// updated, and a new RecordType is added to the target vault's list while the passed
        /// record leaves the old list. An unsynced record is moved locally under a fresh UUID and
        /// flagged for a later sync. In both paths the payload is decrypted with the old vault's
        /// key, rebuilt from the record and encrypted with the new vault's key.
        /// </summary>
        public async Task<RecordType> MoveRecordToVault(RecordType record, string oldVaultUUID, string newVaultUUID)
        {
            var recOldUUID = record.RecordUUID;

            var recordUUID = "";

            if (record.IsSynced)
            {
                var request = new RecordTyteMoveRequest
                {
                    NewRecordUUID = Guid.NewGuid().ToString(),
                    NewVaultUUID = newVaultUUID,
                    Payload = cryptoService.EncryptPlainData(PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(record, cryptoService.DecryptEncodedString(record.Payload, oldVaultUUID))), newVaultUUID).get(),
                    RecordUUID = record.RecordUUID,
                    VaultUUID = oldVaultUUID,
                };

                // If Success is not true, nothing local changes and recordUUID stays empty, so the
                // dashboard is not told.
                var response = await rpcService.MoveVaultRecord(request);

                if (response.Success == true)
                {
                    record.RpcRecord.VaultUUID = newVaultUUID;
                    record.RpcRecord.PayLoad = request.Payload;
                    record.RpcRecord.RecordUUID = request.NewRecordUUID;
                    record.RpcRecord.UpdatedAtUnix = response.UpdatedAtUnix;
                    record.RpcRecord.CreatedAtUnix = response.CreatedAtUnix;
                    record.RpcRecord.RevisionID = response.RevisionID;
                    recordUUID = request.NewRecordUUID;


                    var oldVault = syncedTypes.Keys.First(i => i.VaultUUID == oldVaultUUID);
                    syncedTypes[oldVault].Remove(record);
                    // RecordUUID was already replaced above, so the filter also drops the same
                    // object by reference and removes the entry under both its old and new
                    // identity.
                    oldVault.VaultRecords = oldVault.VaultRecords.Where(w => w.RecordUUID != recOldUUID && !ReferenceEquals(w, record.RpcRecord)).ToArray();
                    this.storageService.SaveSingleVaultForUser(null, oldVault);

                    var newVault = syncedTypes.Keys.First(i => i.VaultUUID == newVaultUUID);
                    // Append yields a new sequence, and ToArray stores it as the vault's
                    // replacement array.
                    newVault.VaultRecords = newVault.VaultRecords.Append(record.RpcRecord).ToArray();
                    var newRecordJson = JObject.Parse(cryptoService.DecryptEncodedString(request.Payload, newVaultUUID));
                    int id = newRecordJson.Value<int>("record_type");
                    // A fresh RecordType wraps the same RpcRecord object. The instance returned by
                    // this method is not itself placed in the new vault's list.
                    syncedTypes[newVault].Add(RecordTypeHelper.GetRecordCopyById(newVault.VaultUUID, id, record.RpcRecord));
                    RecordTypeHelper.FillValuesFromJObject(syncedTypes[newVault].Last(), newRecordJson);

                    this.storageService.SaveSingleVaultForUser(null, newVault);
                }
            }
            else
            {
                // First throws if the source vault is not loaded in syncedTypes.
                var vault = syncedTypes.Keys.First(i => i.VaultUUID == oldVaultUUID); //from

                // The record is dropped from the vault array and local storage only if it was
                // stored there.
                if (vault.VaultRecords.Any(i => i.RecordUUID == record.RecordUUID))
                {
                    vault.VaultRecords = vault.VaultRecords.Where(i => i.RecordUUID != record.RecordUUID).ToArray(); //now vault dont have our record
                    storageService.PerformDataRemove(record);
                }

                record.RpcRecord.VaultUUID = newVaultUUID;
                record.RpcRecord.PayLoad = cryptoService.EncryptPlainData(PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(record, cryptoService.DecryptEncodedString(record.Payload, oldVaultUUID))), newVaultUUID).get();
                record.RpcRecord.RecordUUID = Guid.NewGuid().ToString();

                // These flags mark the moved record as not yet on the server.
                record.StoredWithError = true;
                record.RpcRecord.IsSynced = false;

                syncedTypes[vault].Remove(record);
                var newVault = syncedTypes.Keys.First(i => i.VaultUUID == newVaultUUID);
                newVault.VaultRecords = newVault.VaultRecords.Append(record.RpcRecord).ToArray();
                
                var newRecordJson = JObject.Parse(cryptoService.DecryptEncodedString(record.RpcRecord.PayLoad, newVaultUUID));
                int id = newRecordJson.Value<int>("record_type");
                syncedTypes[newVault].Add(RecordTypeHelper.GetRecordCopyById(newVault.VaultUUID, id, record.RpcRecord));
                RecordTypeHelper.FillValuesFromJObject(syncedTypes[newVault].Last(), newRecordJson);

                this.storageService.PerformDataUpdate(record);


                recordUUID = record.RecordUUID;
            }
            // The dashboard gets both the old and the new UUID so that any entry keyed by the old
            // id can be remapped; a move the server refused leaves it as it was.
            if (!string.IsNullOrEmpty(recordUUID))
            {
                dashBoard.MovedRecord(recOldUUID, recordUUID);
            }
            // Vault counters are refreshed even when the server refused the move.
            messanger.SendEx<AppMessages>(AppMessages.RefreshVaultsCounters);
            return record;
        }
        /// <summary>
        /// Removes data from cach and clears general collection
        /// </summary>
        public void UnloadAllData()
        {
            // Clears the storage cache and every vault list, stops the sync timer and clears the
            // record options held by RecordTypeHelper.
            storageService.ClearCache(null);
            syncedTypes.Clear();
            syncTimer.Stop();

            RecordTypeHelper.ClearRecordOptions();
        }
        /// <summary>
        /// Saves all data imidiately to local cache
        /// </summary>
        /// <returns></returns>
        public async Task SaveAllData()
        {
        }
        /// <summary>
        /// The lock on lokObj guards notVaultedTypes. A new record goes there, not into
        /// syncedTypes, and any exception makes the method return null.
        /// </summary>
        public RecordType CreateNewLocalRecord(RpcVault vault, int type)
        {
            try
            {
                lock (lokObj)
                {

                    var record = RecordTypeHelper.GetRecordCopyById(vault.VaultUUID, type, true);
                    notVaultedTypes.Add(record);
                    return record;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }
        public RpcVault CreateNewLocalVault()
        {
            // Adds an empty vault with an empty record list.
            syncedTypes.Add(new RpcVault(), new List<RecordType>());
            return syncedTypes.Last().Key;
        }
        public RpcVault CreateNewLocalVaultWithAccount( string encryptedKey, string Id, ulong permissionMask ,string name)
        {
           var rpcVault = new RpcVault
            {
                AccountVault = new RpcClientExtended.DataObjects.AccountVault()
                {
                    EcryptedKey = encryptedKey,
                    KeyPairUUID = Id,
                    PermissonMask = permissionMask
                },
                Name = name
            };

            // The placeholder key set in the initializer is replaced: Item1 of the result becomes
            // the encrypted key and Item2 the vault UUID.
            var uuidToKey = cryptoService.CreateVaultToModule();
            rpcVault.VaultUUID = uuidToKey.Item2;
            rpcVault.AccountVault.EcryptedKey = uuidToKey.Item1;
            // Must run after VaultUUID is set, because the name is encrypted under the new vault's
            // key.
            rpcVault.RpcName = cryptoService.EncryptString(rpcVault.Name, rpcVault.VaultUUID);


            syncedTypes.Add(rpcVault, new List<RecordType>());
            return rpcVault;
        }

        public async Task<RecordType> SoftRemoveRecord(RecordType record, string vaultUUId)
        {
            try
            {
                // Removed is set before the call, so the record stays marked as removed locally
                // even when the server call fails; its lists drop it at once.
                record.RpcRecord.Removed = 1;
                record.DataUpdated?.Invoke();
                return await Perform(record, rpcService.SoftRemoveRecord(vaultUUId, record));
            }
            catch (System.Exception ex)
            {
                // On a 500 or 404 response, the record is first sent as an edit. If that edit
                // succeeds, the soft removal is tried again by calling this method recursively.
                if (ex is ResponseException == true && ((ex as ResponseException).ResponseCode == 500 || (ex as ResponseException).ResponseCode == 404))
                    if ((await Perform(record, rpcService.EditVaultSingleRecord(vaultUUId, record))).RpcRecord.Success)
                        return await SoftRemoveRecord(record, vaultUUId);

                // Otherwise the record is marked unsynced, saved locally and queued for a later
                // removal, and null is returned.
                record.RpcRecord.IsSynced = false;

                storageService.PerformDataUpdate(record);
                actionQ.Enqueue(new UnsyncedAction<RecordType>(
                         record, async () =>
                         {
                             return await rpcService.SoftRemoveRecord(vaultUUId, record);
                         }));

                record.DataUpdated?.Invoke();
                return null;
            }
        }
        /// <summary>
        /// Fewer than 100 records go in one request, so exactly 100 takes the chunked path. Larger
        /// arrays are split, and each chunk is sent on its own.
        /// </summary>
        public async Task<RecordType[]> SoftRemoveMassRecords(RecordType[] vaultRecords, string vaultUUID)
        {

            if (vaultRecords.Length < 100)
            {
                try
                {
                    await PerformRecordsList(vaultRecords, rpcService.SoftRemoveMassRecords(vaultUUID, vaultRecords));
                    messanger.SendEx<AppMessages>(AppMessages.RefreshVaultsCounters);
                    return vaultRecords;
                }
                catch (ResponseException)
                {
                    // The queued retry is keyed to the first record and returns the first element
                    // of the server response.
                    actionQ.Enqueue(new UnsyncedAction<RecordType>(
                        vaultRecords.First(), async () =>
                        {
                            var resp = await rpcService.SoftRemoveMassRecords(vaultUUID, vaultRecords);
                            return resp.First();
                        }));

                }

            }
            else
            {
                // Integer division, so 250 records give 250 / 100 + 1 = 3, and that value is
                // passed to ChunkRequest.Partition.
                var chunk_size = vaultRecords.Length / 100 + 1;

                List<RecordType>[] partitions = ChunkRequest.Partition(vaultRecords.ToList(), chunk_size);

                foreach (List<RecordType> chunk in partitions)
                {
                    try
                    {
                        // ToArray is called twice, so the list sent to the server and the list
                        // given to PerformRecordsList are separate arrays.
                        await PerformRecordsList(chunk.ToArray(), rpcService.SoftRemoveMassRecords(vaultUUID, chunk.ToArray()));
                    }
                    catch (ResponseException)
                    {
                        actionQ.Enqueue(new UnsyncedAction<RecordType>(
                        vaultRecords.First(), async () =>
                        {
                            var resp = await rpcService.SoftRemoveMassRecords(vaultUUID, vaultRecords);
                            return resp.First();
                        }));
                    }
                    catch (System.Exception)
                    {

                    }
                }
            }

            // Reached after a ResponseException on the single-request path or after the chunk
            // loop. A successful single request has already returned.
            messanger.SendEx<AppMessages>(AppMessages.RefreshVaultsCounters);
            return vaultRecords;

        }

    }
}
