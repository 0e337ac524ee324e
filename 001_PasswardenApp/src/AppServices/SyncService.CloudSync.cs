/*
 * Keeps vaults and their records in step with the cloud. Outgoing edits are encrypted by
 * cryptoService, sent through rpcService and wrapped by Perform. When a send fails, the item is
 * flagged unsynced and an UnsyncedAction is put on actionQ for a later retry. Vaults coming from
 * the server are merged into syncedTypes, which maps each vault to its records, and UI listeners
 * are told of changes through messanger, partly on the dispatcher thread. PerformSync, also
 * started by the timer, drains actionQ, resends unsynced records, can pull vaults, then refreshes
 * counters and the visible collection. A vault must be a key in syncedTypes before records are
 * added to it, because the lookups use First, which throws when no key matches.
 */
#pragma warning disable CA1416
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using Passwarden.App.Favicon;
using Passwarden.App.Helpers;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{

    /// <summary>
    /// Syncronisation service
    /// </summary>
    public partial class SyncService : IDisposable
    {

        /// <summary>
        /// Remove user permissions from the vault
        /// </summary>
        /// <param name="rpcVault">Vault to remove member from</param>
        /// <param name="userInviteID"></param>
        /// <returns></returns>
        public async Task<RpcVault> RemovePartnerFromVault(RpcVault rpcVault, int userInviteID)
        {
            // The delete request is started here, and its task is passed to Perform together with
            // the vault; the result is whatever Perform returns for that vault.
            return await Perform(rpcVault, rpcService.DeletePartnerFromVault(rpcVault, userInviteID));
        }

        /// <summary>
        /// Create the personal vault
        /// </summary>
        /// <param name="withWelcome">Should create a welcome record</param>
        /// <returns>Default personal vault</returns>
        private async Task<RpcVault> CreateDefaultVault(bool withWelcome = true)
        {
            // The vault is built locally from the current key pair's public key and UUID and a
            // mask granting all permissions; the same "PERSONAL_VAULT" string is localized below
            // for the option label.
            var def = CreateNewLocalVaultWithAccount(accountService.CurrentKeyPair.EncKeyPair.PublicKey, accountService.CurrentKeyPair.KeypairUUID, PermissionMaskHelper.GetMaskForAllPermissions(), "PERSONAL_VAULT");

            // Vaults flagged IsPersonal have their decrypted name run through GetLocalizedString
            // when they are merged from the cloud.
            def.IsPersonal = true;

            // The result of SyncVault is not used. If the send fails while CreatedAtUnix is 0,
            // SyncVault removes the vault and throws, so no welcome record is created.
            await SyncVault(def, false);

            // The vault option list is initialized before the personal vault is added to it under
            // its localized name.
            RecordTypeHelper.InitializeInternalVaultRecordOptionsArray();
            RecordTypeHelper.AddInternalVaultRecordOption("PERSONAL_VAULT".GetLocalizedString(), def.VaultUUID);

            if (withWelcome)
            {
                // The new SecureNote needs at least three components, which receive the localized
                // title, vault name and text strings. With fewer, the indexing throws.
                var welcomeSecureNote = CreateNewLocalRecord(def, (int)RecordInnerType.SecureNote);

                welcomeSecureNote.RecordComponents[0].Value = "DEFAULT_RECORD_TITLE".GetLocalizedString();
                welcomeSecureNote.RecordComponents[1].Value = "PERSONAL_VAULT".GetLocalizedString();
                welcomeSecureNote.RecordComponents[2].Value = "DEFAULT_RECORD_TEXT".GetLocalizedString();

                if (welcomeSecureNote.TagsComponents == null)
                {
                    welcomeSecureNote.TagsComponents = new List<TagsModelRpc>();
                }

                // The default tag points back to this note and vault by UUID, and its icon is
                // chosen from the tag's localized name.
                welcomeSecureNote.TagsComponents.Add(new TagsModelRpc { Tag = "DEFAULT_TAG".GetLocalizedString(), TagIconColor=TagsToBrush.GetTagIconFromName("DEFAULT_TAG".GetLocalizedString()), RecordUUId = welcomeSecureNote?.RecordUUID, VaultUUId = def?.VaultUUID });

                // RecordTagsList is only given an empty list here; the tag itself goes into
                // TagsComponents.
                if (welcomeSecureNote.RpcRecord.RecordTagsList == null)
                {
                    welcomeSecureNote.RpcRecord.RecordTagsList = new List<TagsModelRpc>();
                }

                // SyncNewRecord adds the note to the vault's list in syncedTypes and sends it. On
                // failure it queues a retry and returns null, but the note is still attached
                // below.
                await SyncNewRecord(welcomeSecureNote, def);

                // A payload that is still null at this point is encrypted here, so the record
                // attached to the vault carries an encrypted payload.
                if (welcomeSecureNote.Payload == null)
                {
                    UpdatePayload(ref welcomeSecureNote, def.VaultUUID);
                }

                // Only the note's RpcRecord goes into VaultRecords, and FirstLaunchEvent is sent
                // only on the welcome path.
                def.VaultRecords = new[] { welcomeSecureNote.RpcRecord };
                messanger.SendEx(AppMessages.FirstLaunchEvent);
            }
            else
            {
                // An empty array rather than null, so code reading VaultRecords can enumerate it
                // without a check.
                def.VaultRecords = new VaultRecord[] { };
            }

            return def;
        }

        /// <summary>
        /// Synchronize vault data to the cloud
        /// </summary>
        /// <param name="vault">Vault</param>
        /// <param name="nameChanged">Is name changed</param>
        /// <returns>Synced vault </returns>
        public async Task<RpcVault> SyncVault(RpcVault vault, bool nameChanged = false)
        {
            try
            {
                // On success, the vault returned by Perform is flagged synced and returned, not
                // the argument.
                var syncedVault = await this.Perform(vault, rpcService.EditVault(vault, CancellationToken.None));
                syncedVault.IsSynced = true;

                return syncedVault;
            }
            catch (Exception e)
            {
                // A vault whose CreatedAtUnix is 0 is dropped from syncedTypes and from storage,
                // and the failure surfaces as a ResponseException that the caller must handle.
                if (vault.CreatedAtUnix == 0)
                {
                    this.syncedTypes.Remove(vault);
                    this.storageService.RemoveVault(vault);

                    throw new RpcClient.Rpc.ResponseException();
                }

                // Any other vault keeps its local state. An EditVault retry is queued for
                // PerformSync, and the argument is returned flagged unsynced.
                if (vault.CreatedAtUnix != 0)
                    this.actionQ.Enqueue(new UnsyncedAction<RpcVault>(vault, async () => { return await this.rpcService.EditVault(vault); }));

                vault.IsSynced = false;

                return vault;
            }
        }
     
        /// <summary>
        /// Synchronize vaults from cloud
        /// </summary>
        /// <returns></returns>
        public async Task<bool> SyncMassVaultsFromCloud()
        {
            try
            {
                var needCreateBackup = false;
                // Revision 1 is sent when the user has no stored vaults; otherwise the highest
                // stored RevisionID is sent. For example, stored revisions 3, 9 and 5 send 9.
                // Convert.ToInt32 throws above int.MaxValue, and that lands in the outer catch,
                // which returns false.
                ulong someVaultRevisionId = 1;
                var vaults = storageService.LoadVaultsForUser(accountService.Login);
                if (vaults.Count() > 0)
                {
                    someVaultRevisionId = vaults.OrderByDescending(x => x.RevisionID).First().RevisionID;
                }

                var vaultsRes = await rpcService.GetVaults(null, withRecords: true, lastRevisionId: Convert.ToInt32(someVaultRevisionId));

                // A failed response returns false, so PerformSync counts nothing as changed from
                // this pull.
                if (!vaultsRes.Success)
                {
                    return false;
                }

                var foundVaults = vaultsRes.Vaults;

                foreach (var newVault in foundVaults)
                {
                    // Each vault is handled in its own try, so an error on one vault skips only
                    // that vault and the loop goes on.
                    try
                    {
                        // Existing vaults are matched by VaultUUID against a snapshot of the
                        // syncedTypes keys.
                        var currentVault = syncedTypes.Keys.ToList().FirstOrDefault(i => i.VaultUUID == newVault.VaultUUID);

                        int tmpRemoved;
                        if (currentVault != null)
                        {
                            // Removed is saved before MemberClone overwrites it, so the messages
                            // below can compare the old and new states.
                            tmpRemoved = currentVault.Removed;
                            // A local revision newer than the server's marks that a backup is
                            // needed.
                            if (currentVault.RevisionID > newVault.RevisionID)
                            {
                                needCreateBackup = true;
                            }

                            currentVault.MemberClone(newVault);
                            currentVault.Name = cryptoService.DecryptEncodedString(currentVault.RpcName, currentVault.VaultUUID);

                            if (currentVault.IsPersonal)
                            {
                                currentVault.Name = currentVault.Name.GetLocalizedString();
                            }

                            // The order of checks matters. Removed 2 sends VaultLeaved whatever
                            // the old value was; otherwise a rise means a soft delete and a fall
                            // means a restore, and anything else is a plain edit. For example, old
                            // 0 and new 1 sends VaultSoftDeleted, while old 1 and new 0 sends
                            // VaultRestored.
                            await GalaSoft.MvvmLight.Threading.DispatcherHelper.RunAsync(() =>
                            {
                                if (currentVault.Removed == 2)
                                {
                                    messanger.SendEx(AppMessages.VaultLeaved, currentVault.VaultUUID);
                                }
                                else if (tmpRemoved < currentVault.Removed)
                                {

                                    messanger.SendEx(AppMessages.VaultSoftDeleted, currentVault.VaultUUID);
                                }
                                else if (tmpRemoved > currentVault.Removed)
                                {
                                    messanger.SendEx(AppMessages.VaultRestored, currentVault.VaultUUID);
                                }
                                else
                                {
                                    messanger.SendEx(AppMessages.VaultEdited, currentVault.VaultUUID);
                                }
                            });
                        }
                        else
                        {
                            // A new vault is added to the crypto module before its name is
                            // decrypted with its VaultUUID.
                            this.cryptoService.AddVaultToModule(newVault);

                            newVault.Name = cryptoService.DecryptEncodedString(newVault.RpcName, newVault.VaultUUID);

                            if (newVault.IsPersonal)
                            {
                                newVault.Name = newVault.Name.GetLocalizedString();
                            }

                            if (newVault.VaultRecords == null)
                            {
                                newVault.VaultRecords = new VaultRecord[] { };
                            }

                            // Records that arrived with the vault are flagged synced, since they
                            // came from the server.
                            foreach (var record in newVault.VaultRecords)
                            {
                                record.IsSynced = true;
                            }

                            var RecordTypeList = new []{ newVault };
                            GenerateRecordTypes(in RecordTypeList, false, false);

                            // Only a PermissiomMask above 4 adds the vault to the record options;
                            // for example, 4 does not and 5 does.
                            if (newVault.PermissiomMask > 4)
                            {
                                RecordTypeHelper.AddInternalVaultRecordOption(newVault.Name, newVault.VaultUUID);
                            }

                            // The new vault is saved and announced through NewSyncedVault with a
                            // null second argument, and it counts as a reason for a backup.
                            storageService.SaveSingleVaultForUser(null, newVault);
                            NewSyncedVault?.Invoke(newVault, null);

                            needCreateBackup = true;
                        }

                        //Сравнивает коллекции, если их нет, то создает и выводит сообщение
                        var record_types = syncedTypes.Keys.ToArray();
                        // This runs after every vault, new or existing, so each pass can send a
                        // CloudRecordAdded message.
                        var missingCR = RegenerateRecordTypes(in record_types);

                        messanger.SendEx(AppMessages.CloudRecordAdded, missingCR.ToArray());
                    }
                    catch (Exception e)
                    {
                    }
                }

                // True when some vault was new or had a higher local revision; any exception
                // outside the per-vault try returns false.
                return needCreateBackup;
            }
            catch (Exception e)
            {
                return false;
            }
        }


        /// <summary>
        /// Synchronize vault data from the cloud and add if it does not exist
        /// </summary>
        /// <param name="vault">Local vault to sync with cloud access</param>
        /// <returns></returns>
        public async Task<RpcVault> SyncVaultFromCloud(RpcVault vault)
        {
            // Removed is captured before any server call, so the message checks compare it with
            // the value the server returns.
            int tmpRemoved = vault.Removed;

            try
            {
                // A vault with CreatedAtUnix 0 is sent with EditVault instead of fetched, and the
                // reply is copied into it; no messages are sent on this path.
                if (vault.CreatedAtUnix == 0)
                {
                    vault.MemberClone(await rpcService.EditVault(vault));
                    return vault;
                }

                // res is read only for its Removed value and UUID; the vault argument is what gets
                // returned.
                var res = await Perform(vault, rpcService.GetSingleVault(vault.VaultUUID, true));

                // Uses the same message order as the mass pull, except that no message is sent
                // when Removed is unchanged.
                await GalaSoft.MvvmLight.Threading.DispatcherHelper.RunAsync(() =>
                {
                    var vaults = new[] { vault };
                    GenerateRecordTypes(in vaults, false, false);

                    if (res.Removed == 2)
                    {
                        messanger.SendEx(AppMessages.VaultLeaved, res.VaultUUID);
                    }
                    else if (tmpRemoved < res.Removed)
                    {

                        messanger.SendEx(AppMessages.VaultSoftDeleted, res.VaultUUID);
                    }
                    else if (tmpRemoved > res.Removed)
                    {
                        messanger.SendEx(AppMessages.VaultRestored, res.VaultUUID);
                    }
                });

                return vault;
            }
            catch(Exception e)
            {
                // Only a server answer (no access) means the vault was left; a failed connection
                // keeps it, as PerformSync keeps a queued action.
                if (IsServerAnswer(e))
                {
                    messanger.SendEx(AppMessages.VaultLeaved, vault.VaultUUID);
                }

                // null tells the caller the vault could not be refreshed, whether or not
                // VaultLeaved was sent.
                return null;
            }
        }

        /// <summary>
        /// Sync vault with new name
        /// </summary>
        /// <param name="vault">Vault to edit with specified name</param>
        /// <param name="newName">New vault name</param>
        /// <returns>Synced vault</returns>
        public async Task<RpcVault> SyncVaultWithNewName(RpcVault vault, string newName)
        {
            try
            {
                // The new name is encrypted with the vault's UUID before the edit. Name and the
                // option label change only after the server call returns.
                vault.RpcName = cryptoService.EncryptString(newName, vault.VaultUUID);

                var vaultRes = await Perform(vault, rpcService.EditVault(vault));

                RecordTypeHelper.UpdateVaultOptionName(newName, vault.VaultUUID);

                vault.Name = newName;

                this.storageService.SaveSingleVaultForUser("", vault);
                return vaultRes;
            }
            catch (Exception e)
            {
                // On failure RpcName already holds the encrypted new name while Name keeps the old
                // one; the vault is only flagged unsynced.
                vault.IsSynced = false;
                return vault;
            }
        }

        /// <summary>
        /// Приватный метод для загрузки и кэширования фавикона
        /// </summary>
        /// <param name="recordType"></param>
        private void LoadAndCacheFavicon(RecordType recordType)
        {
            // ID 7 fetches by IconKey. ID 9 fetches only when its icon is the default email image,
            // using GetMailProvider as the key. Other IDs do nothing.
            if (recordType.ID == 7)
            {
                FaviconService.LoadAndCacheFavicon(recordType.IconKey, rpcService.CurrentAccessToken);
                return;
            }
            if (recordType.ID == 9 && recordType.IconKey == "EmailAccountItem_DrawingImage")
            {
                FaviconService.LoadAndCacheFavicon(recordType.GetMailProvider(), rpcService.CurrentAccessToken);
            }
        }

        /// <summary>
        /// Sync new data record
        /// </summary>
        /// <param name="recordType">Record</param>
        /// <param name="vault">Vault to save to</param>
        /// <returns>Synced record</returns>
        public async Task<RecordType> SyncNewRecord(RecordType recordType, RpcVault vault)
        {
            LoadAndCacheFavicon(recordType);

            // First throws InvalidOperationException when no syncedTypes key has this VaultUUID,
            // so the vault must be registered before a record is added.
            var currRecordVault = syncedTypes.First(v => v.Key.VaultUUID == vault.VaultUUID);
            syncedTypes[currRecordVault.Key].Add(recordType);

            // Once the record has a vault, it no longer belongs in notVaultedTypes.
            if (notVaultedTypes.Contains(recordType))
            {
                notVaultedTypes.Remove(recordType);
            }

            return await SyncRecord(recordType, currRecordVault.Key.VaultUUID);
        }

        /// <summary>
        /// Sync new data records
        /// </summary>
        /// <param name="recordTypes">Records</param>
        /// <param name="vault">Vault to save to</param>
        /// <returns>Synced records</returns>
        public async Task<RecordType[]> SyncNewMassRecords(RecordType[] recordTypes, RpcVault vault, bool import = false)
        {
            var itemsCount = recordTypes.Length;

            // An empty array returns null, not an empty array, and leaves isImporting untouched.
            if (itemsCount == 0)
            {
                return null;
            }

            // isImporting is a service-wide flag, and this method does not reset it.
            isImporting = import;

            SimpleIoc.Default.GetInstance<ITrialService>();

            var currRecordVault = syncedTypes.First(i => i.Key.VaultUUID == vault.VaultUUID);
            // The records join the vault's list before the send, so they stay in syncedTypes even
            // when the send fails and they are queued.
            currRecordVault.Value.AddRange(recordTypes);

            // The result of SyncMassRecord is discarded, and the input array is returned in every
            // case.
            await SyncMassRecord(recordTypes, vault.VaultUUID, true, import);
            return recordTypes;
        }

        /// <summary>
        /// Cuts the array into consecutive pieces of the given size, keyed 0, 1 and so on. For
        /// example, 6 items with size 3 give key 0 with items 0 to 2 and key 1 with items 3 to 5.
        /// </summary>
        private Dictionary<int, T[]> Split<T>(T[] array, int size)
        {
            Dictionary<int, T[]> result = new Dictionary<int, T[]>();

            for (int i = 0; i < array.Count() / size; i++)
            {
                result.Add(
                    i, array.Skip(i * size).Take(size).ToArray());
            }

            return result;
        }

        /// <summary>
        /// Mark item as deleted
        /// </summary>
        /// <param name="recordType">Record</param>
        /// <param name="vaultUUID">Container</param>
        /// <returns>Marked record</returns>
        public async Task MarkAsIrrelevant(RecordType recordType, string vaultUUID, string compName)
        {
            try
            {
                // The named component is marked first, and then the record is sent as a
                // single-record edit. Errors are caught and nothing is queued for retry.
                await cryptoService.MarkAsIrrelevant(recordType, vaultUUID, compName);
                recordType.RpcRecord.VaultUUID = vaultUUID;

                var res = await Perform(recordType, rpcService.EditVaultSingleRecord(vaultUUID, recordType));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Sync single record
        /// </summary>
        /// <param name="recordType">Record</param>
        /// <param name="vaultUUID">Container</param>
        /// <returns>Synced record</returns>
        public async Task<RecordType> SyncRecord(RecordType recordType, string vaultUUID)
        {
            try
            {
                // The payload is encrypted before IsSynced is set to true; the catch resets the
                // flag to false if encryption or the send fails.
                await UpdatePayloadAsync(recordType, vaultUUID);
                recordType.RpcRecord.IsSynced = true;

                LoadAndCacheFavicon(recordType);
                // Removed picks the request: 1 soft-removes, 2 hard-removes, and 0 or any other
                // value sends an edit.
                switch (recordType.RpcRecord.Removed)
                {
                    case 0:
                    default:

                        return await Perform(recordType, this.rpcService.EditVaultSingleRecord(vaultUUID, recordType));

                    case 1:

                        return await SoftRemoveRecord(recordType, vaultUUID);

                    case 2:

                        return await HardRemoveRecord(recordType, vaultUUID);
                }
            }
            catch (Exception e)
            {
                // The record is saved as unsynced, an edit is queued for PerformSync, DataUpdated
                // fires, and null tells the caller the send failed.
                recordType.RpcRecord.IsSynced = false;
                storageService.PerformDataUpdate(recordType);

                this.actionQ.Enqueue(new UnsyncedAction<RecordType>(recordType, async () => { return await rpcService.EditVaultSingleRecord(vaultUUID, recordType); }));

                recordType.DataUpdated?.Invoke();

                return null;
            }
        }

        /// <summary>
        /// Mass records sync
        /// </summary>
        /// <param name="recordType"></param>
        /// <param name="vaultUUID"></param>
        /// <returns></returns>
        public async Task<RecordType[]> SyncMassRecord(RecordType[] recordType, string vaultUUID, bool updatePayload = true, bool import = false)
        {
            try
            {
                if (updatePayload)
                {
                    // Each element is passed by ref, so the crypto service can replace the entry
                    // in the array itself.
                    for (int i = 0; i < recordType.Length; i++)
                    {
                        UpdatePayload(ref recordType[i], vaultUUID);
                        recordType[i].RpcRecord.IsSynced = true;
                    }
                }

                // Fewer than 100 records go in one request. From 100 on, Partition is asked for
                // Length / 100 + 1 parts; for example, 250 records ask for 3 parts.
                if (recordType.Length < 100)
                {
                    await PerformRecordsList(recordType, this.rpcService.EditVaultRecords(vaultUUID, recordType, import));
                }
                else
                {
                    int numberOfChunks = recordType.Length / 100 + 1;
                    var chunks = ChunkRequest.Partition(recordType.ToList(), numberOfChunks);

                    foreach (var chunk in chunks)
                    {
                        try
                        {
                            await PerformRecordsList(chunk.ToArray(), this.rpcService.EditVaultRecords(vaultUUID, chunk.ToArray(), import));
                        }catch
                        {
                            // A failed part is flagged unsynced and queued for retry, as a failed
                            // single request is below, and the other parts still go out.
                            QueueUnsyncedRecords(chunk, vaultUUID);
                            continue;
                        }
                    }
                }

                // CloudRecordAdded carries every record, including those from parts that failed
                // and were queued.
                messanger.SendEx(AppMessages.CloudRecordAdded, recordType);

                return recordType;
            }
            catch (Exception e)
            {
                // A failure outside the parts, such as during encryption or in the single request,
                // queues every record.
                QueueUnsyncedRecords(recordType, vaultUUID);
                return null;
            }
        }

        /// <summary>
        /// Flags records whose mass sync failed as unsynced, saves them and queues an edit of each
        /// for retry.
        /// </summary>
        private void QueueUnsyncedRecords(IEnumerable<RecordType> records, string vaultUUID)
        {
            foreach (var record in records)
            {
                record.RpcRecord.IsSynced = false;
                storageService.PerformDataUpdate(record);

                // The foreach variable is captured once per iteration, so each queued job resends
                // its own record as a single edit.
                this.actionQ.Enqueue(new UnsyncedAction<RecordType>(record, async () => { return await rpcService.EditVaultSingleRecord(vaultUUID, record); }));

                record.DataUpdated?.Invoke();
            }
        }

        /// <summary>
        /// Update payload encrypts data using crypto service to perform encrypt/decrypt operations
        /// </summary>
        /// <param name="record"></param>
        /// <param name="vaultUUID"></param>
        private void UpdatePayload(ref RecordType record, string vaultUUID)
        {
            // The record is passed by ref so the crypto service can swap it, and VaultUUID is set
            // afterwards so it lands on whichever object remains.
            cryptoService.EncryptRecordTypePayload(ref record, vaultUUID);
            record.RpcRecord.VaultUUID = vaultUUID;
        }

        private async Task UpdatePayloadAsync(RecordType record, string vaultUUID)
        {
            // Same steps as UpdatePayload without ref, so the object passed in is the one that
            // gets VaultUUID.
            await cryptoService.EncryptRecordTypePayloadAsync(record, vaultUUID);
            record.RpcRecord.VaultUUID = vaultUUID;
        }

        /// <summary>
        /// Search vault containing this record type (Obsolete)
        /// </summary>
        /// <param name="record"></param>
        /// <returns></returns>
        [Obsolete]
        private string FindVaultForRecord(RecordType record)
        {
            // Reads the VaultUUID stored on the record; null when RpcRecord is null.
            return record.RpcRecord?.VaultUUID;
        }

        /// <summary>
        /// True when the server answered the failed call (an HTTP error such as 403 or 404, which a
        /// retry would meet again), false when it was not reached.
        /// </summary>
        private static bool IsServerAnswer(Exception e)
        {
            // A nonzero ResponseCode counts as an answer. With code 0, a Flurl inner exception
            // that carries a Response also counts. Exceptions of any other type give false.
            return e is RpcClient.Rpc.ResponseException re && (re.ResponseCode != 0 || (re.InnerException as Flurl.Http.FlurlHttpException)?.Call?.Response != null);
        }

        /// <summary>
        /// Timer delegate method
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        async void onTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
        {
            // Enabled is checked again, so an elapsed event raised after the timer was stopped
            // starts no sync.
            if (this.syncTimer.Enabled)
            {
                await this.PerformSync(false);
            }
        }
        



        /// <summary>
        /// Run synchronization operation
        /// </summary>
        /// <param name="withVaults">Synhronize accessed vaults</param>
        public async Task PerformSync(bool withVaults)
        {
            // Every run, timer runs included, waits five seconds before doing anything.
            await Task.Delay(5000);

            try
            {
                // A failure to refresh the account status is ignored, and the sync goes on.
                await accountService.UpdateAccountStatusAsync();
            }
            catch (Exception e)
            {
            }

            var needSyncCounters = false;
            try
            {
                if (actionQ.Count > 0)
                {
                    // An action leaves the queue once its job has run, a job that returns false
                    // included, or once the server refused it (an HTTP error answer, such as 403 or
                    // 404, which a retry would meet again). Any other exception (no connection)
                    // stops the draining and the failed action stays first in the queue.
                    while (actionQ.Count > 0)
                    {
                        var action = actionQ.Peek();
                        try
                        {
                            // Storage is updated only when the job returns true.
                            if (await action.Job())
                            {
                                storageService.PerformDataUpdate(action.ActionItem);
                            }
                        }
                        catch (RpcClient.Rpc.ResponseException e) when (IsServerAnswer(e))
                        {
                        }
                        actionQ.Dequeue();
                    }

                    // Set only when the whole queue drained; a connection failure jumps to the
                    // catch and leaves the flag false.
                    needSyncCounters = true;
                }
            }
            catch
            {
            }

            try
            {
                // The query is lazy and covers every vault's records. A failed resend queues a
                // further action inside SyncRecord, which waits for the next run.
                var records = syncedTypes.Values.SelectMany(i => i).Where(j => j.IsSynced == false);
                if(records != null)
                {
                    foreach (var record in records)
                    {
                        await this.SyncRecord(record, record.RpcRecord.VaultUUID);

                        needSyncCounters = true;
                    }
                }
            }
            catch
            {
            }

            try
            {
                if (withVaults)
                {
                    // Vaults are pulled only on request, and a true result also triggers the
                    // refresh below.
                    var needSyncMassVaultResult = await SyncMassVaultsFromCloud();

                    needSyncCounters = needSyncCounters | needSyncMassVaultResult;
                }
            }catch
            {
            }

            try
            {
                // The refresh messages and the reload run only when something was sent or changed.
                // The reload clears and then retrieves the parent items source on the dispatcher
                // thread.
                if (needSyncCounters)
                {
                    messanger.SendEx(AppMessages.UpdateTrash);
                    messanger.SendEx(AppMessages.UpdateCategoryCounters);
                    messanger.SendEx(AppMessages.UpdateTrialServiceCounter);

                    await DispatcherHelper.RunAsync(() =>
                    {
                        ItemsSourceHelper.GetParentItemsSourceIfExist()?.ClearCollection();
                        ItemsSourceHelper.GetParentItemsSourceIfExist()?.RetrieveCollection();
                    });
                }
            }
            catch
            {
            }
        }
    }
}
