/*
 * Manages the sync session: login refreshes the key chain and the UI record-type serializer,
 * clears pending actions and starts the sync timer, while logout unloads all data. Vault update
 * events refetch a shared vault, keep RecordTypeHelper's vault options in line with its permission
 * mask and notify the UI through the messenger. Record types are read from the shared syncedTypes
 * map keyed by vault and decrypted with that vault's UUID.
 */
using Flurl.Http;
using GalaSoft.MvvmLight.Messaging;
using Microsoft.Win32;
using Passwarden.App.Helpers;
using Polly;
using Polly.Retry;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Timers;

namespace Passwarden.App.AppServices
{
    public partial class SyncService : IDisposable
    {
        public delegate void SyncVaultAdded(RpcVault vault, Object args);

        private static Object lokObj = new Object();

        private static Object objForSync = new Object();
        

    }
    public partial class SyncService
    {
        /// <summary>
        /// TrialService listens for UpdateTrialServiceCounter and re-reads its device figures when
        /// it arrives.
        /// </summary>
        private void UpdateCounters()
        {
            messanger.SendEx(AppMessages.UpdateCategoryCounters);
            messanger.SendEx(AppMessages.UpdateTrash);
            messanger.SendEx(AppMessages.UpdateTrialServiceCounter);
            messanger.SendEx(AppMessages.RefreshVaultsCounters);
        }

        public void Dispose()
        {
            UnloadAllData();
            storageService.Dispose();
        }
    }
    public partial class SyncService
    {
        public RecordType[] GetRecordTypesForVault(RpcVault vault)
        {
            // Each stored type payload is decrypted with the vault's UUID and rebuilt into a
            // RecordType. The result keeps the order of the vault's entry in syncedTypes.
            var types = syncedTypes[vault].Select(i => i.RpcRecord);
            var result = new RecordType[types.Count()];
            for (int i = 0; i < types.Count(); i++)
            {
                var dec = cryptoService.DecryptEncodedString(types.ElementAt(i).PayLoad, vault.VaultUUID);
                result[i] = Helpers.RecordTypeHelper.CreateRecordFromRpc(dec, types.ElementAt(i), vault.VaultUUID);
            }
            return result;
        }

        public RecordType GetRecordTypeByUUID(string UUID)
        {
            // Searches every vault's type list for the matching RecordUUID and returns null when
            // no vault has it.
            var result = syncedTypes.Values.AsParallel().Select(i => i.Select(j => j).FirstOrDefault(k => k.RecordUUID == UUID)).FirstOrDefault(r => r != null);
            return result;
        }
    }
    public partial class SyncService
    {
        private async void OnLogoutMessage()
        {
            UnloadAllData();
        }

        private async Task OnLoginMessage()
        {
            // This call sits outside the try, so an exception here propagates and the sync timer
            // is not started.
            await cryptoService.UpdateServiceKeyChain();
            
            try
            {
                
                typesSerializer = await storageService.LoadUITypeSerializer();
                // Sends the cached version, or "0" when nothing is cached. A non-null reply
                // replaces the serializer and is saved, while a null reply keeps the cached one.
                var receivedTypesSerializer = await rpcService.GetUITypes(typesSerializer == null ? "0" : typesSerializer.Version);

                if (receivedTypesSerializer != null)
                {
                    typesSerializer = receivedTypesSerializer;
                    await storageService.SaveUITypesSerializer(receivedTypesSerializer);
                }

                // Clearing the queue and starting the timer also happen in the catch, so a failed
                // type fetch still starts syncing.
                actionQ.Clear();

                syncTimer.Start();

            }
            catch (Exception ex)
            {
                Logger.Info(ex, "UI type serializer load error");
                actionQ.Clear();
                syncTimer.Start();
            }
            // Runs after either path, so RecordTypeHelper gets the new serializer, the cached one
            // or null.
            RecordTypeHelper.UITypesSerializer = this.typesSerializer;
        }
    }

    public partial class SyncService
    {
        public async Task OnUpdateVaultEvent(string uuid)
        {
            try
            {
                var updated = syncedTypes.Keys.FirstOrDefault(i => i.VaultUUID == uuid);

                Logger.Info("UpdateVaultEvent -----  log");
                Logger.Info($"Vault local to work uuid= {updated?.VaultUUID};" +
                    $" record count = {updated?.VaultRecords?.Length}" +
                    $" personal = {updated?.IsPersonal}" +
                    $" name = {updated?.Name}");

                // An unknown UUID is handled as a newly created vault.
                if (updated is null)
                {
                    await OnCreatedVaultSSE(ev: new VaultCreatedEvent() { VaultUUID = uuid });
                }
                else
                {
                    if (updated.IsPersonal)
                    {
                        return;
                    }
                    // Refetches the vault and decrypts its name. An empty name triggers a full
                    // SyncVaultFromCloud and returns before any option change or UI message.
                    updated = await Perform(updated, rpcService.GetSingleVault(uuid));
                    updated.Name = cryptoService.DecryptEncodedString(updated.RpcName, updated.VaultUUID);
                    if (string.IsNullOrEmpty(updated.Name))
                    {
                        Logger.Info("Decode vault not successeded, trying again");
                        await SyncVaultFromCloud(updated);

                        Logger.Info($"After process vault local to work uuid= {updated?.VaultUUID};" +
                        $" record count = {updated?.VaultRecords?.Length}" +
                        $" personal = {updated?.IsPersonal}" +
                        $" name = {updated?.Name}");
                        return;
                    }

                    Logger.Info("Decode vault is successefull, updating vaultrecordoptions");
                    Logger.Info($"After process vault local to work uuid= {updated?.VaultUUID};" +
                    $" record count = {updated?.VaultRecords?.Length}" +
                    $" personal = {updated?.IsPersonal}" +
                    $" name = {updated?.Name}");

                    // The permission mask drives the record options. Below 4, an existing option
                    // is removed; above 4, a missing one is added; exactly 4 changes nothing. For
                    // example, mask 2 with an option present removes it, and mask 8 without one
                    // adds it under the decrypted name.
                    if (RecordTypeHelper.VaultRecordOptions.Any(i => i.Value.CompareTo(updated.VaultUUID) == 0) && 
                        updated.PermissiomMask < 4ul)
                    {
                        RecordTypeHelper.RemoveInternalVaultRecordOption(updated.VaultUUID);
                    }

                    if (!RecordTypeHelper.VaultRecordOptions.Any(i => i.Value.CompareTo(updated.VaultUUID) == 0) && updated.PermissiomMask > 4ul)
                    {
                        RecordTypeHelper.AddInternalVaultRecordOption(updated.Name, updated.VaultUUID);
                    }
                    Logger.Info("Vault update success, sending msg to ui");
                    messanger.SendEx(AppMessages.VaultEdited, updated.VaultUUID);
                    messanger.SendEx(AppMessages.SSEVaultUpdateCurrentUser, updated);

                    Logger.Info("Updating counters");
                    // The partner list update is sent only for more than one partner, and null
                    // Partners skips it.
                    if (updated?.Partners?.Count() > 1) messanger.SendEx(AppMessages.UpdatedPartnersList, uuid);
                    ReGenerate();
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed, so awaiting this method does not throw.
                Logger.Info(ex, "Vault update error");
            }
        }
    }
}
