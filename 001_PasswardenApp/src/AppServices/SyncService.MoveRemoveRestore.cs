/*
 * Moves records between vaults, leaves vaults or families, hard-removes and restores records, and
 * soft-removes, hard-removes and restores vaults. Each operation keeps four things in step: the
 * server through rpcService, the in-memory syncedTypes map from vault to its typed record list,
 * each vault's VaultRecords array, and local storage. Dashboard and messenger notifications
 * follow. Records that were never synced are moved locally only, with a fresh UUID and a payload
 * re-encrypted for the target vault. When a server call fails, several methods queue an
 * UnsyncedAction retry in actionQ and keep the local change.
 */
using CsvHelper;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    using CommonServiceLocator;
    using global::RpcClient.Rpc;
    using global::RpcClient.Rpc.Extended;
    using GalaSoft.MvvmLight.Messaging;
    using Newtonsoft.Json.Linq;
    using RpcClientExtended;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public partial class SyncService : IDisposable
    {
        /// <summary>
        /// Returns the same record objects it was given, changed in place, except when every record
        /// is unsynced: then the list of those records is returned. An empty input takes the first
        /// branch and returns an empty array, because 0 equals records.Length. Records whose move
        /// the server rejects stay in their old vault but are still part of the returned array.
        /// </summary>
        public async Task<RpcClientExtended.DataObjects.RecordType[]> MoveMassRecordToVault(RecordType[] records, string newVaultUUID)
        {
            // Batches under 100 go to the server in one request. Larger batches are split into
            // chunks, and each chunk gets its own try/catch.
            if(records.Length < 100)
            {
                List<RecordType> unsyncedRecords = new List<RecordType>();
                foreach (RecordType record in records)
                {
                    // Both UUIDs are captured before the RpcRecord fields are overwritten below,
                    // so the old vault lookup and the dashboard call still see the original
                    // values.
                    string oldVaultUUID = record.RpcRecord.VaultUUID;
                    string oldRecordUUID = record.RecordUUID;
                    string uuid = "";
                    if (!record.IsSynced)
                    {
                        // First throws InvalidOperationException if the record's vault is not a
                        // key in syncedTypes.
                        RpcVault oldVault = syncedTypes.Keys.First(h => h.VaultUUID == oldVaultUUID);
                        // The record is dropped from the old vault's array and from storage only
                        // if it is actually listed there.
                        if (oldVault.VaultRecords.Any(r => r.RecordUUID == record.RecordUUID))
                        {
                            oldVault.VaultRecords = oldVault.VaultRecords.Where(w => w.RecordUUID != record.RecordUUID).ToArray();
                            storageService.PerformDataRemove(record);
                        }

                        record.RpcRecord.VaultUUID = newVaultUUID;
                        // The stored payload is decrypted with the old vault UUID, rebuilt into
                        // payload bytes by PayloadGenerator, and encrypted again with the new
                        // vault UUID.
                        record.RpcRecord.PayLoad = cryptoService.EncryptPlainData(PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(record, cryptoService.DecryptEncodedString(record.Payload, oldVaultUUID))), newVaultUUID).get();
                        // The record gets a new client-side GUID and stays flagged StoredWithError
                        // and not synced, so the server has no copy of it yet.
                        record.RpcRecord.RecordUUID = Guid.NewGuid().ToString();
                        record.StoredWithError = true;
                        record.RpcRecord.IsSynced = false;
                        syncedTypes[oldVault].Remove(record);

                        RpcVault newVault = syncedTypes.Keys.First(x => x.VaultUUID == newVaultUUID);
                        newVault.VaultRecords = newVault.VaultRecords.Append(record.RpcRecord).ToArray();

                        // The new payload is decrypted to read its record_type, which picks the
                        // typed copy that GetRecordCopyById creates. FillValuesFromJObject then
                        // fills that copy; Last() is the copy just added.
                        JObject savedObj = JObject.Parse(cryptoService.DecryptEncodedString(record.RpcRecord.PayLoad, newVaultUUID));
                        int recType = savedObj.Value<int>("record_type");
                        syncedTypes[newVault].Add(RecordTypeHelper.GetRecordCopyById(newVault.VaultUUID, recType, record.RpcRecord));
                        RecordTypeHelper.FillValuesFromJObject(syncedTypes[newVault].Last(), savedObj);

                        storageService.PerformDataUpdate(record);

                        uuid = record.RecordUUID;

                        // The dashboard is told the old and new UUIDs so it can re-point the
                        // entry.
                        dashBoard.MovedRecord(oldRecordUUID, uuid);

                        messanger.SendEx(AppMessages.RefreshVaultsCounters);

                        unsyncedRecords.Add(record);
                    }
                }
                // When every record in the set was unsynced, the method returns those records and
                // sends nothing to the server.
                if(unsyncedRecords.Count == records.Length)
                {
                    return unsyncedRecords.ToArray();
                }
                // Maps each client-generated NewRecordUUID to its record. The response loop finds
                // records by responce[i].RecordUUID, so it expects the server to return the new
                // UUID there. Dictionary.Add throws on a duplicate key.
                Dictionary<string, RecordType> newUUID_OldRecord = new Dictionary<string, RecordType>();
                List<RecordTyteMoveRequest> requestArray = new List<RecordTyteMoveRequest>();
                foreach (RecordType record in records)
                {
                    // Records already moved locally in the first pass are left out of the server
                    // request.
                    if (unsyncedRecords.Contains(record))
                    {
                        continue;
                    }
                    string oldVaultUUID = record.RpcRecord.VaultUUID;
                    string oldRecordUUID = record.RecordUUID;

                    RecordTyteMoveRequest request = new RecordTyteMoveRequest
                    {
                        NewRecordUUID = Guid.NewGuid().ToString(),
                        NewVaultUUID = newVaultUUID,
                        Payload = cryptoService.EncryptPlainData(PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(record, cryptoService.DecryptEncodedString(record.Payload, oldVaultUUID))), newVaultUUID).get(),
                        RecordUUID = record.RecordUUID,
                        VaultUUID = oldVaultUUID
                    };
                    requestArray.Add(request);
                    newUUID_OldRecord.Add(request.NewRecordUUID, record);
                }

                // One RPC call carries every synced record in the batch.
                VaultRecord[] responce = await rpcService.MoveMassRecordToVault(requestArray.ToArray());

                // requestArray[i] is read with the same index as responce[i], so the code takes
                // response order to match request order.
                for (int i = 0; i < responce.Length; i++)
                {
                    var recTuple = newUUID_OldRecord.First(j => j.Key == responce[i].RecordUUID);
                    // Entries without Success leave the record unchanged in its old vault.
                    if(responce[i].Success)
                    {
                        recTuple.Value.RpcRecord.VaultUUID = newVaultUUID;
                        recTuple.Value.RpcRecord.PayLoad = responce[i].PayLoad;
                        recTuple.Value.RpcRecord.RecordUUID = responce[i].RecordUUID;
                        recTuple.Value.RpcRecord.UpdatedAtUnix = responce[i].UpdatedAtUnix;
                        recTuple.Value.RpcRecord.CreatedAtUnix = responce[i].CreatedAtUnix;
                        recTuple.Value.RpcRecord.RevisionID = responce[i].RevisionID;

                        // The old vault drops the entry both by the original record UUID and by
                        // reference to this RpcRecord, which now carries the new UUID. The vault
                        // is then saved.
                        RpcVault oldVault = syncedTypes.Keys.First(j => j.VaultUUID == requestArray[i].VaultUUID);
                        syncedTypes[oldVault].Remove(recTuple.Value);
                        oldVault.VaultRecords = oldVault.VaultRecords.Where(w => w.RecordUUID != requestArray[i].RecordUUID && !ReferenceEquals(w, recTuple.Value.RpcRecord)).ToArray();
                        storageService.SaveSingleVaultForUser(null, oldVault);

                        RpcVault newVault = syncedTypes.Keys.First(z => z.VaultUUID == newVaultUUID);
                        newVault.VaultRecords = newVault.VaultRecords.Append(recTuple.Value.RpcRecord).ToArray();

                        // record_type comes from the payload built for the request, decrypted with
                        // the new vault UUID.
                        JObject savedObj = JObject.Parse(cryptoService.DecryptEncodedString(requestArray[i].Payload, newVaultUUID));
                        int recType = savedObj.Value<int>("record_type");
                        syncedTypes[newVault].Add(RecordTypeHelper.GetRecordCopyById(newVault.VaultUUID, recType, recTuple.Value.RpcRecord));
                        RecordTypeHelper.FillValuesFromJObject(syncedTypes[newVault].Last(), savedObj);
                        storageService.SaveSingleVaultForUser(null, newVault);
                        dashBoard.MovedRecord(requestArray[i].RecordUUID, responce[i].RecordUUID);
                    }
                }
            }
            else
            {
                // The second argument grows with the batch size. For 250 records it is 250/100 + 1
                // = 3.
                var chunks = ChunkRequest.Partition(records.ToList(), records.Length/100 + 1);
                foreach(List<RecordType> chunk in chunks)
                {
                    // If a chunk fails, the general RPC error is shown and the loop moves on to
                    // the next chunk. Changes already made to that chunk's records are kept.
                    try
                    {
                        List<RecordType> unsyncedRecords = new List<RecordType>();
                        foreach (RecordType record in chunk)
                        {
                            string oldVaultUUID = record.RpcRecord.VaultUUID;
                            string oldRecordUUID = record.RecordUUID;
                            string uuid = "";
                            if (!record.IsSynced)
                            {
                                RpcVault oldVault = syncedTypes.Keys.First(h => h.VaultUUID == oldVaultUUID);
                                if (oldVault.VaultRecords.Any(r => r.RecordUUID == record.RecordUUID))
                                {
                                    oldVault.VaultRecords = oldVault.VaultRecords.Where(w => w.RecordUUID != record.RecordUUID).ToArray();
                                    storageService.PerformDataRemove(record);
                                }

                                record.RpcRecord.VaultUUID = newVaultUUID;
                                record.RpcRecord.PayLoad = cryptoService.EncryptPlainData(PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(record, cryptoService.DecryptEncodedString(record.Payload, oldVaultUUID))), newVaultUUID).get();
                                record.RpcRecord.RecordUUID = Guid.NewGuid().ToString();
                                record.StoredWithError = true;
                                record.RpcRecord.IsSynced = false;
                                syncedTypes[oldVault].Remove(record);

                                RpcVault newVault = syncedTypes.Keys.First(cur => cur.VaultUUID == newVaultUUID);
                                newVault.VaultRecords = newVault.VaultRecords.Append(record.RpcRecord).ToArray();

                                JObject savedObj = JObject.Parse(cryptoService.DecryptEncodedString(record.RpcRecord.PayLoad, newVaultUUID));
                                int recType = savedObj.Value<int>("record_type");
                                syncedTypes[newVault].Add(RecordTypeHelper.GetRecordCopyById(newVault.VaultUUID, recType, record.RpcRecord));
                                RecordTypeHelper.FillValuesFromJObject(syncedTypes[newVault].Last(), savedObj);

                                storageService.PerformDataUpdate(record);

                                uuid = record.RecordUUID;

                                dashBoard.MovedRecord(oldRecordUUID, uuid);

                                messanger.SendEx(AppMessages.RefreshVaultsCounters);

                                unsyncedRecords.Add(record);
                            }
                        }
                        if (unsyncedRecords.Count == chunk.Count)
                        {
                            // Nothing in this chunk is left for the server, so the loop goes on
                            // with the next chunk.
                            continue;
                        }
                        Dictionary<string, RecordType> newUUID_OldRecord = new Dictionary<string, RecordType>();
                        List<RecordTyteMoveRequest> requestArray = new List<RecordTyteMoveRequest>();
                        foreach (RecordType record in chunk)
                        {
                            if (unsyncedRecords.Contains(record))
                            {
                                continue;
                            }
                            string oldVaultUUID = record.RpcRecord.VaultUUID;
                            string oldRecordUUID = record.RecordUUID;

                            RecordTyteMoveRequest request = new RecordTyteMoveRequest
                            {
                                NewRecordUUID = Guid.NewGuid().ToString(),
                                NewVaultUUID = newVaultUUID,
                                Payload = cryptoService.EncryptPlainData(PlaintextData_t.makeFromUCharVector(PayloadGenerator.GeneratePayloadByte(record, cryptoService.DecryptEncodedString(record.Payload, oldVaultUUID))), newVaultUUID).get(),
                                RecordUUID = record.RecordUUID,
                                VaultUUID = oldVaultUUID
                            };
                            requestArray.Add(request);
                            newUUID_OldRecord.Add(request.NewRecordUUID, record);
                        }

                        // Each chunk is sent in its own RPC call, one after another.
                        VaultRecord[] responce = await rpcService.MoveMassRecordToVault(requestArray.ToArray());

                        for (int i = 0; i < responce.Length; i++)
                        {
                            var recTuple = newUUID_OldRecord.First(j => j.Key == responce[i].RecordUUID);
                            if (responce[i].Success)
                            {
                                recTuple.Value.RpcRecord.VaultUUID = newVaultUUID;
                                recTuple.Value.RpcRecord.PayLoad = responce[i].PayLoad;
                                recTuple.Value.RpcRecord.RecordUUID = responce[i].RecordUUID;
                                recTuple.Value.RpcRecord.UpdatedAtUnix = responce[i].UpdatedAtUnix;
                                recTuple.Value.RpcRecord.CreatedAtUnix = responce[i].CreatedAtUnix;
                                recTuple.Value.RpcRecord.RevisionID = responce[i].RevisionID;

                                RpcVault oldVault = syncedTypes.Keys.First(j => j.VaultUUID == requestArray[i].VaultUUID);
                                syncedTypes[oldVault].Remove(recTuple.Value);
                                oldVault.VaultRecords = oldVault.VaultRecords.Where(w => w.RecordUUID != requestArray[i].RecordUUID && !ReferenceEquals(w, recTuple.Value.RpcRecord)).ToArray();
                                storageService.SaveSingleVaultForUser(null, oldVault);

                                RpcVault newVault = syncedTypes.Keys.First(cvv => cvv.VaultUUID == newVaultUUID);
                                newVault.VaultRecords = newVault.VaultRecords.Append(recTuple.Value.RpcRecord).ToArray();

                                JObject savedObj = JObject.Parse(cryptoService.DecryptEncodedString(requestArray[i].Payload, newVaultUUID));
                                int recType = savedObj.Value<int>("record_type");
                                syncedTypes[newVault].Add(RecordTypeHelper.GetRecordCopyById(newVault.VaultUUID, recType, recTuple.Value.RpcRecord));
                                RecordTypeHelper.FillValuesFromJObject(syncedTypes[newVault].Last(), savedObj);
                                storageService.SaveSingleVaultForUser(null, newVault);
                                dashBoard.MovedRecord(requestArray[i].RecordUUID, responce[i].RecordUUID);
                            }
                        }
                    }
                    catch(Exception ex)
                    {
                        _ = ex;
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError, -1);
                    }
                }
            }
            // The vault counters are refreshed once more after all batches or chunks have run.
            messanger.SendEx(AppMessages.RefreshVaultsCounters);
            return records;
        }

        /// <summary>
        /// On server success, the vault is marked Removed = 2, its events are cleared, and it is
        /// dropped from syncedTypes and storage. A false result or any exception leaves local state
        /// unchanged; an exception returns false.
        /// </summary>
        public async Task<bool> LeaveVault(RpcVault rpcVault)
        {
            try
            {
                bool result = await rpcService.LeaveVault(rpcVault.VaultUUID);
                if (result)
                {
                    // In this file, Removed is set to 0 on restore, 1 on soft remove, and 2 on
                    // hard remove and on leaving.
                    rpcVault.Removed = 2;
                    rpcVault.ClearEvents();
                    syncedTypes.Remove(rpcVault);
                    storageService.RemoveVault(rpcVault);
                }
                return result;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Sends manageFamily.UserUUID to rpcService.LeaveVault and changes no local state. Any
        /// exception returns false.
        /// </summary>
        public async Task<bool> LeaveFamily(Models.FamilyModel manageFamily)
        {
            try
            {
                return await rpcService.LeaveVault(manageFamily.UserUUID);
            }
            catch(Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Removed is set to 2 before Perform runs, and it stays 2 if the call fails.
        /// </summary>
        public async Task<RecordType> HardRemoveRecord(RecordType record, string vaultUUId)
        {
            try
            {
                record.RpcRecord.Removed = 2;
                return await Perform(record, rpcService.HardRemoveRecord(vaultUUId, record));
            }
            catch (Exception)
            {
                // On failure the record is marked unsynced and a retry that repeats the RPC is
                // queued. The trash view is told to update, and null is returned.
                record.RpcRecord.IsSynced = false;
                actionQ.Enqueue(new UnsyncedAction<RecordType>(record, async () => { return await rpcService.HardRemoveRecord(vaultUUId, record); }));
                messanger.SendEx(AppMessages.UpdateTrash);
                return null;
            }
        }

        /// <summary>
        /// Removed is reset to 0 first. On success, the trash view is updated and the record is
        /// regenerated before Perform's result is returned.
        /// </summary>
        public async Task<RecordType> RestoreRecord(RecordType record, string vaultUUId)
        {
            try
            {
                record.RpcRecord.Removed = 0;
                RecordType result = await Perform(record, rpcService.RestoreRecord(vaultUUId, record));
                messanger.SendEx(AppMessages.UpdateTrash);
                RegenerateRecord(record);
                return result;
            }
            catch (Exception)
            {
                // On failure a retry is queued, DataUpdated subscribers are notified if there are
                // any, the record is regenerated, and null is returned, so local state still shows
                // the restore.
                record.RpcRecord.IsSynced = false;
                actionQ.Enqueue(new UnsyncedAction<RecordType>(record, async () => { return await rpcService.RestoreRecord(vaultUUId, record); }));
                record.DataUpdated?.Invoke();
                RegenerateRecord(record);
                return null;
            }
        }

        /// <summary>
        /// Returns the input array on completion, or null when the outer try fails.
        /// </summary>
        public async Task<RecordType[]> RestoreMassRecord(RecordType[] records, string vaultUUID)
        {
            try
            {
                if(records.Length < 100)
                {
                    // Under 100 records, a single RestoreMassRecords call covers the whole array.
                    await PerformRecordsList(records, rpcService.RestoreMassRecords(vaultUUID, records));
                }
                else
                {
                    var chunks = ChunkRequest.Partition(records.ToList(), records.Length / 100 + 1);
                    foreach (List<RecordType> chunk in chunks)
                    {
                        // Each chunk is restored with its own call. A failing chunk is ignored and
                        // the loop moves on.
                        try
                        {
                            await PerformRecordsList(records, rpcService.RestoreMassRecords(vaultUUID, chunk.ToArray()));
                        }
                        catch {}
                    }
                }
                return records;
            }
            catch(Exception)
            {
                // The queued retry is keyed to the first record. It restores the whole array again
                // and reports only the first returned record.
                actionQ.Enqueue(new UnsyncedAction<RecordType>(records.First(), async () => { return (await rpcService.RestoreMassRecords(vaultUUID, records)).First(); }));
                return null;
            }
        }

        /// <summary>
        /// Returns the server result, or the vault itself when the call fails, so callers get a
        /// vault either way.
        /// </summary>
        public async Task<RpcVault> SoftRemoveVault(RpcVault vault)
        {
            try
            {
                return await Perform(vault, rpcService.SoftRemoveVault(vault));
            }
            catch (Exception)
            {
                // Only a vault that is not removed is moved to soft-removed; a value of 2 is kept
                // as it is. The retry is queued, and the vault is saved locally.
                if(vault.Removed == 0)
                {
                    vault.Removed = 1;
                }
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(vault, async () => { return await rpcService.SoftRemoveVault(vault); }));
                storageService.SaveSingleVaultForUser(null, vault);
                return vault;
            }
        }

        /// <summary>
        /// Events are cleared and the vault leaves syncedTypes before the server call, so it is
        /// gone from memory even if that call fails. With withRpcRequest false, no server call is
        /// made.
        /// </summary>
        public async Task<RpcVault> HardRemoveVault(RpcVault vault, bool withRpcRequest = true)
        {
            try
            {
                vault.ClearEvents();
                syncedTypes.Remove(vault);
                if(withRpcRequest)
                {
                    RpcVault result = await Perform(vault, rpcService.HardRemoveVault(vault));
                }
                // Perform stored the vault again; a hard-deleted vault leaves the offline cache.
                storageService.RemoveVault(vault);
                return vault;
            }
            catch (ResponseException e)
            {
                // A 504 response is rethrown to the caller. Every other failure marks the vault
                // unsynced, removes it from storage, and returns null without queueing a retry.
                if(e.ResponseCode == 504)
                {
                    throw e;
                }
                vault.IsSynced = false;
                storageService.RemoveVault(vault);
                return null;
            }
            catch (Exception)
            {
                vault.IsSynced = false;
                storageService.RemoveVault(vault);
                return null;
            }
        }

        public async Task<RpcVault> RestoreVault(RpcVault vault)
        {
            try
            {
                // After the server restore, records are merged from the server's vault list into
                // the result, the vault is saved, and the dashboard is notified.
                RpcVault result = await Perform(vault, rpcService.RestoreSingleVault(vault));
                await SyncVaultAfterDelete(result);
                storageService.SaveSingleVaultForUser(null, vault);
                // OnVaultRestored runs on a thread-pool thread, and that work is awaited before
                // returning.
                await Task.Run(() => { dashBoard.OnVaultRestored(vault); });
                return result;
            }
            catch (Exception ex)
            {
                _ = ex;
                // Only a soft-removed vault is reset to 0. The vault is marked unsynced and a
                // retry is queued, but the caller still gets the vault back as restored.
                if(vault.Removed == 1)
                {
                    vault.Removed = 0;
                }
                vault.IsSynced = false;
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(vault, async () => { return await rpcService.RestoreSingleVault(vault); }));
                // Records are still merged from the server list when it can be fetched.
                try
                {
                    await SyncVaultAfterDelete(vault);
                }
                catch (Exception)
                {
                }
                storageService.SaveSingleVaultForUser(null, vault);
                await Task.Run(() => { dashBoard.OnVaultRestored(vault); });
                return vault;
            }
        }

        /// <summary>
        /// Being async void, this method cannot be awaited by its callers. Any exception ends it
        /// silently, and vaults saved before the failure stay saved.
        /// </summary>
        private async void SyncLocalStorage()
        {
            try
            {
                // Local vaults are reconciled with the cloud first. One vault list is then fetched
                // and shared by every merge, so each vault costs no extra request.
                RpcVault[] local_list = storageService.LoadVaultsForUser(accountService.Login);
                local_list = await SyncVaultsWithCloud(local_list);
                VaultsResponse cloud_list = await rpcService.GetVaults(null, true, 1);
                foreach (RpcVault vault in local_list)
                {
                    await SyncVaultAfterDelete(vault, cloud_list);
                    storageService.SaveSingleVaultForUser(null, vault);
                }
                // The typed record lists are rebuilt from the merged vaults.
                GenerateRecordTypes(local_list, true);
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// When no list is given, one is fetched using the vault's RevisionID. Convert.ToInt32
        /// throws if that value does not fit in an int. The same vault object is returned. Its
        /// records are unchanged when no cloud vault has its UUID.
        /// </summary>
        public async Task<RpcVault> SyncVaultAfterDelete(RpcVault vault, VaultsResponse cloud_list = null)
        {
            if (cloud_list == null)
            {
                cloud_list = await rpcService.GetVaults(null, true, Convert.ToInt32(vault.RevisionID));
            }
            foreach (RpcVault cloud_vault in cloud_list.Vaults)
            {
                if (cloud_vault.VaultUUID.CompareTo(vault.VaultUUID) == 0)
                {
                    // Server records come first in the union; duplicates are dropped by Union's
                    // default equality on VaultRecord, and a null list on either side counts as
                    // empty.
                    vault.VaultRecords = (cloud_vault.VaultRecords ?? new VaultRecord[] { }).Union(vault.VaultRecords ?? new VaultRecord[] { }).ToArray();
                    break;
                }
            }
            return vault;
        }
    }
}
