/*
 * Merges a cloud vault list into the local vault array and reacts to vault, record, invite,
 * account and family events pushed by the server. ProcessEvent is the entry point for each pushed
 * event. It tests the event's type in a fixed chain and passes vault events to OnCreatedVaultSSE
 * or an OnUpdateVaultEvent overload, record events to OnUpdateRecordsEvent, and other events to
 * the account, notification and dialog services. Vault handlers fetch the vault over RPC, update
 * syncedTypes, storage and messenger subscribers, then call ReGenerate. When a step throws, most
 * of them enqueue an UnsyncedAction on actionQ that holds the vault and a delegate that fetches it
 * again. processLocalDifference separately rewrites a local vault array from a cloud response and
 * reports whether it counted a change.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Threading;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using GalaSoft.MvvmLight.Messaging;
using NLog;

namespace Passwarden.App.AppServices
{
    public partial class SyncService : IDisposable
    {
        /// <summary>
        /// Both arguments are passed by ref, but only local_list is reassigned: appending or
        /// filtering builds a new array, and the caller sees it through the ref. The return value
        /// is true only when a newer cloud revision was taken, a cloud vault was appended, or
        /// record arrays differ in presence or length. Partner and key replacements alone leave it
        /// false.
        /// </summary>
        private bool processLocalDifference(ref RpcVault[] local_list, ref VaultsResponse cloud_list)
        {
            bool changed = false;
            // With no local vaults, the cloud array itself becomes the local list and counts as a
            // change. The merge and removal passes below are skipped entirely.
            if (local_list.Length == 0)
            {
                local_list = cloud_list.Vaults;
                return true;
            }

            foreach (var cloud_vault in cloud_list.Vaults)
            {
                bool found = false;
                // The scan does not stop at the first match, so every local entry that carries
                // this UUID is processed on its own.
                for (int i = 0; i < local_list.Length; i++)
                {
                    if (cloud_vault.VaultUUID.CompareTo(local_list[i].VaultUUID) == 0)
                    {
                        found = true;
                        bool should_stay_changed = false;
                        // Example: local revision 3 and cloud revision 5 means the cloud vault
                        // replaces the local one and changed becomes true. With local revision 5
                        // and cloud revision 3, the partner and timestamp checks run instead.
                        if (local_list[i].RevisionID < cloud_vault.RevisionID)
                        {
                            local_list[i] = cloud_vault;
                            changed = true;
                            should_stay_changed = true;
                        }
                        else if (local_list[i].Partners.Count() != cloud_vault.Partners.Count() || !local_list[i].Partners.All(p => cloud_vault.Partners.Any(q => q.Id == p.Id && q.PermissionMask == p.PermissionMask)))
                        {
                            // This branch runs when the revision check did not replace the vault
                            // but the partner sets differ: either the counts differ, or some local
                            // partner has no cloud partner with the same Id and PermissionMask.
                            // The vault is replaced, but changed is left as it was.
                            local_list[i] = cloud_vault;
                            should_stay_changed = true;
                        }
                        else if (local_list[i].UpdatedAtUnix == cloud_vault.UpdatedAtUnix)
                        {
                            // This runs only when neither replacement above happened. Matching
                            // update timestamps mark the local vault as synced, and the flag is
                            // kept on the local object.
                            local_list[i].IsSynced = true;
                        }
                        // After a replacement above, local_list[i] is the cloud vault itself, so
                        // this key check can only fire for a vault that was kept.
                        if (local_list[i].AccountVault.EcryptedKey != cloud_vault.AccountVault.EcryptedKey)
                        {
                            local_list[i] = cloud_vault;
                            should_stay_changed = true;
                        }
                        // If one side has records and the other is null, or both have arrays of
                        // different lengths, the list counts as changed. After a replacement, both
                        // sides are the same object and this check cannot fire.
                        if (local_list[i].VaultRecords != null || cloud_vault.VaultRecords != null)
                        {
                            if (local_list[i].VaultRecords == null || cloud_vault.VaultRecords == null || local_list[i].VaultRecords.Length != cloud_vault.VaultRecords.Length)
                            {
                                changed = true;
                            }

                        }
                        if (!should_stay_changed)
                        {
                            // For a vault that was kept, cloud records come first and local-only
                            // records follow. Union drops entries that compare equal, and a null
                            // side counts as empty.
                            local_list[i].VaultRecords = (cloud_vault.VaultRecords ?? new VaultRecord[0]).Union(local_list[i].VaultRecords ?? new VaultRecord[0]).ToArray();
                        }
                    }
                }

                if (!found)
                {
                    // A cloud vault with no local match is added at the end, which creates a new
                    // array each time.
                    local_list = local_list.Append(cloud_vault).ToArray();
                    changed = true;
                }
            }
            if (cloud_list.Vaults.Length != 0) // sync only if we have at least one vault in cloud
            {
                // The pass runs backwards and marks removed vaults as null instead of shrinking
                // the array, so the indexes stay valid. Because this pass is skipped for an empty
                // cloud list, every local vault is kept in that case.
                for (int i = local_list.Length - 1; i >= 0; i--)
                {
                    var local_vault = local_list[i];
                    bool found = false;
                    foreach (var cloud_vault in cloud_list.Vaults)
                    {
                        if (cloud_vault.VaultUUID == local_vault.VaultUUID)
                        {
                            found = true;
                        }
                    }
                    // A local vault missing from the cloud whose permission mask includes the
                    // VAULT_DELETE bit is kept, and the vault is sent back through SyncVault.
                    if (!found && (local_vault.PermissiomMask & (ulong)PermissionVaultType.VAULT_DELETE) == (ulong)PermissionVaultType.VAULT_DELETE)
                    {
                        // The task is not awaited, so this method returns before SyncVault
                        // finishes, and any error from SyncVault does not reach the caller.
                        Task.Run(async () =>
                        {
                            return await SyncVault(local_vault, false);
                        });
                    }
                    // delete local vault if we are not owner
                    else if (!found)
                    {
                        // A vault missing from the cloud without the delete bit is removed from
                        // storage, and its slot is set to null so the filter below drops it.
                        storageService.RemoveVault(local_vault);
                        local_list[i] = null;
                    }
                }
            }
            // The filter runs whether or not the removal pass ran, and it removes every null
            // entry, including any that came from the cloud array.
            local_list = local_list.Where(i => i != null).ToArray();
            return changed;
        }

        /// <summary>
        /// Builds the local copy of a vault the server reports as created, stores it, and notifies
        /// listeners. The vault starts unsynced, and only a run with no exceptions raises
        /// NewSyncedVault and calls ReGenerate.
        /// </summary>
        public async Task OnCreatedVaultSSE(VaultCreatedEvent ev)
        {
            var newVault = CreateNewLocalVault();
            newVault.IsSynced = false;

            // get info from cloud
            try
            {
                // newVault is reassigned only after Perform completes. If a later step throws, the
                // queued retry holds the fetched vault; otherwise it holds the blank one.
                newVault = await Perform(newVault, rpcService.GetSingleVault(ev.VaultUUID));
                // The vault is added to the crypto module before its encoded name is decrypted
                // with the vault UUID.
                cryptoService.AddVaultToModule(newVault);
                newVault.Name = cryptoService.DecryptEncodedString(newVault.RpcName, newVault.VaultUUID);

                // A null record list is replaced with an empty array, so the loop below and
                // GenerateRecordTypes always receive an array.
                if (newVault.VaultRecords == null)
                {
                    newVault.VaultRecords = new VaultRecord[] { };
                }
                foreach (var rec in newVault.VaultRecords)
                {
                    rec.IsSynced = true;
                }
                // Record types are generated for this single vault only.
                GenerateRecordTypes(new RpcVault[] { newVault }, false);

                // Set record type for vaults
                if (newVault.PermissiomMask > (ulong)PermissionVaultType.RECORD_VIEW)
                    RecordTypeHelper.AddInternalVaultRecordOption(newVault.Name, newVault.VaultUUID);

                storageService.SaveSingleVaultForUser(null, newVault);
            }
            catch (Exception e)
            {
                // The retry delegate fetches the same vault UUID again. The early return skips the
                // NewSyncedVault event and ReGenerate.
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(newVault, async () =>
                {
                    return await rpcService.GetSingleVault(ev.VaultUUID);
                }));
                return;
            }
            NewSyncedVault?.Invoke(newVault, null);
            ReGenerate();
        }

        /// <summary>
        /// Forwards to the UUID overload. On failure it only logs and regenerates; nothing is
        /// queued for retry.
        /// </summary>
        async Task OnUpdateVaultEvent(VaultUpdatedEvent obj)
        {
            try
            {
                await OnUpdateVaultEvent(obj.VaultUUID);
            }
            catch (Exception e)
            {
                Logger.Trace($"OnUpdateVaultEvent newName\n{LoggingSettings.GetLogFor(e.Message)}");
                ReGenerate();
            }
        }

        /// <summary>
        /// Refreshes a soft-deleted vault and tells subscribers by UUID. If no synced vault has the
        /// UUID, First throws before the try, and the exception reaches the catch in ProcessEvent.
        /// </summary>
        async Task OnUpdateVaultEvent(VaultSoftDeleteEvent obj)
        {
            var updated = syncedTypes.Keys.First(i => i.VaultUUID == obj.VaultUUID); // should never fail
            try
            {
                // The refreshed vault replaces the one found in syncedTypes only after the fetch
                // completes.
                updated = await Perform(updated, rpcService.GetSingleVault(obj.VaultUUID, true));
            }
            catch (Exception e)
            {
                // A failed refresh is queued for retry, and no VaultSoftDeleted message or
                // regenerate follows.
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(updated, async () =>
                {
                    return await rpcService.GetSingleVault(obj.VaultUUID);
                }));
                return;
            }
            messanger.SendEx(AppMessages.VaultSoftDeleted, updated.VaultUUID);
            ReGenerate();
        }

        /// <summary>
        /// The vault is fetched first, and only then dropped from syncedTypes and storage. If the
        /// fetch throws, the vault stays in place and a retry is queued.
        /// </summary>
        async Task OnUpdateVaultEvent(VaultHardDeleteEvent obj)
        {
            var updated = syncedTypes.Keys.First(i => i.VaultUUID == obj.VaultUUID); // should never fail
            try
            {
                updated = await Perform(updated, rpcService.GetSingleVault(obj.VaultUUID, true));
                // The fetched vault is removed by key from syncedTypes. This works only if that
                // object counts as the same key as the one found above.
                syncedTypes.Remove(updated);
                storageService.RemoveVault(updated);
                messanger.SendEx(AppMessages.VaultLeaved, updated.VaultUUID);
            }
            catch (Exception e)
            {
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(updated, async () =>
                {
                    return await rpcService.GetSingleVault(obj.VaultUUID);
                }));
                return;
            }
            ReGenerate();
        }

        /// <summary>
        /// Same flow as the soft-delete handler, but it finishes with a VaultRestored message.
        /// </summary>
        async Task OnUpdateVaultEvent(VaultRestoredEvent obj)
        {
            var updated = syncedTypes.Keys.First(i => i.VaultUUID == obj.VaultUUID); // should never fail
            try
            {
                updated = await Perform(updated, rpcService.GetSingleVault(obj.VaultUUID, true));
            }
            catch (Exception e)
            {
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(updated, async () =>
                {
                    return await rpcService.GetSingleVault(obj.VaultUUID);
                }));
                return;
            }
            messanger.SendEx(AppMessages.VaultRestored, updated.VaultUUID);
            ReGenerate();
        }

        /// <summary>
        /// Leaving makes no RPC call. The vault's events are cleared, then the vault is removed
        /// from syncedTypes and storage, and subscribers receive VaultLeaved.
        /// </summary>
        async Task OnUpdateVaultEvent(VaultLeftEvent obj)
        {
            var updated = syncedTypes.Keys.First(i => i.VaultUUID == obj.VaultUUID); // should never fail
            try
            {
                updated.ClearEvents();
                syncedTypes.Remove(updated);
                storageService.RemoveVault(updated);
                messanger.SendEx(AppMessages.VaultLeaved, updated.VaultUUID);
            }
            catch (Exception e)
            {
                // If clearing or removing throws, the vault is queued so it can be fetched again.
                actionQ.Enqueue(new UnsyncedAction<RpcVault>(updated, async () =>
                {
                    return await rpcService.GetSingleVault(obj.VaultUUID);
                }));
                return;
            }
            ReGenerate();
        }

        /// <summary>
        /// The method is async void, so callers cannot await it. Any exception from a handler is
        /// caught and discarded at the bottom. Only the first matching type branch runs, and the
        /// IsForUI check always runs after it.
        /// </summary>
        public async void ProcessEvent(IEvent neededEvent)
        {
            try
            {
                if (neededEvent is AccountParanoidChangeEvent)
                {
                    var data = neededEvent as AccountParanoidChangeEvent;
                    // A paranoid-mode change signed with a different key pair than this client's
                    // current one starts the deactivation timer. A matching UUID does nothing.
                    if (data.CurrentUUID != rpcService.CurrentKeyPairUUID)
                    {
                        messanger.SendEx(AppMessages.AppDeactivatingTimer);
                    }
                }
                else if (neededEvent is UserLogoutEvent)
                {
                    var data = neededEvent as UserLogoutEvent;
                    // A logout event and a GDPR user deletion both end in the same local logout.
                    await accountService.LogoutAsync();
                }
                else if (neededEvent is GDPRUserDeletedEvent)
                {
                    var data = neededEvent as GDPRUserDeletedEvent;
                    await accountService.LogoutAsync();
                }
                else if (neededEvent is VaultCreatedEvent)
                {
                    var data = neededEvent as VaultCreatedEvent;
                    await OnCreatedVaultSSE(data);
                }
                else if (neededEvent is VaultUpdatedEvent)
                {
                    var data = neededEvent as VaultUpdatedEvent;
                    await OnUpdateVaultEvent(data);
                }
                else if (neededEvent is VaultSoftDeleteEvent)
                {
                    var data = neededEvent as VaultSoftDeleteEvent;
                    // Subscribers receive Regenerate before the vault is refreshed, so they react
                    // before the soft-delete message is sent.
                    messanger.SendEx(AppMessages.Regenerate);
                    await OnUpdateVaultEvent(data);
                }
                else if (neededEvent is VaultHardDeleteEvent)
                {
                    var data = neededEvent as VaultHardDeleteEvent;
                    await OnUpdateVaultEvent(data);
                }
                else if (neededEvent is VaultLeftEvent)
                {
                    var data = neededEvent as VaultLeftEvent;
                    await OnUpdateVaultEvent(data);
                }
                else if (neededEvent is VaultRestoredEvent)
                {
                    var data = neededEvent as VaultRestoredEvent;
                    await OnUpdateVaultEvent(data);
                }
                else if (neededEvent is RecordsListChangedEvent)
                {
                    var data = neededEvent as RecordsListChangedEvent;
                    await OnUpdateRecordsEvent(data);
                }
                else if (neededEvent is RecordsListSoftDeletedEvent)
                {
                    var data = neededEvent as RecordsListSoftDeletedEvent;
                    await OnUpdateRecordsEvent(data);
                }
                else if (neededEvent is RecordsListHardDeletedEvent)
                {
                    var data = neededEvent as RecordsListHardDeletedEvent;
                    await OnUpdateRecordsEvent(data);
                }
                else if (neededEvent is RecordsListRestoredEvent)
                {
                    var data = neededEvent as RecordsListRestoredEvent;
                    await OnUpdateRecordsEvent(data);
                }
                else if (neededEvent is InviteConfirmationEvent)
                {
                    var data = neededEvent as InviteConfirmationEvent;
                    // An invite confirmation only shows a toast; no vault is refreshed.
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_INVITE_CONFIRMATION_TITLE".GetLocalizedString());
                }
                else if (neededEvent is InviteConfirmedEvent)
                {
                    var data = neededEvent as InviteConfirmedEvent;
                    // The vault is refreshed before the toast is shown, so an exception from the
                    // refresh skips the toast.
                    await OnUpdateVaultEvent(data.VaultUUID);
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_INVITE_CONFIRMED_TITLE".GetLocalizedString());
                }
                else if (neededEvent is InviteDeclinedEvent)
                {
                    var data = neededEvent as InviteDeclinedEvent;
                    var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
                    var curVault = vaultsService.Vaults.FirstOrDefault(cur => cur.VaultUUID == data.VaultUUID);
                    if (curVault != null)
                    {
                        // Users is changed on the dispatcher, and the first entry whose Email
                        // matches the event's Username is removed.
                        await DispatcherHelper.RunAsync(() =>
                        {
                            curVault.Users.Remove(curVault.Users.FirstOrDefault(cur => cur.Email == data.Username));
                        });
                    }
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_INVITE_DECLINED_TITLE".GetLocalizedString());
                }
                else if (neededEvent is InviteUpdatedEvent)
                {
                    var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
                    var data = neededEvent as InviteUpdatedEvent;
                    // The shared vault is connected by invite id and vault UUID before the toast
                    // is shown.
                    await vaultsService.ConnectSharedVault(data.InviteId, data.VaultUUID);
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_INVITE_UPDATED_TITLE".GetLocalizedString());
                }
                else if (neededEvent is SubscriptionUpdated)
                {
                    await accountService.UpdateAccountStatusAsync();
                }
                // partner conn/disconn UI
                else if (neededEvent is PartnerRemovedEvent)
                {
                    var remEvent = neededEvent as PartnerRemovedEvent;
                    // The removed partner itself can no longer read the vault: it leaves as on
                    // vault.left.
                    var vault = syncedTypes.Keys.FirstOrDefault(i => i.VaultUUID == remEvent.VaultUUID);
                    // When the vault is not in syncedTypes or has no partners, the expression is
                    // null, not true, so only a refresh by UUID runs.
                    if (vault?.Partners?.Any(i => i.Id == remEvent.PartnerId && i.Username == accountService.Login) == true)
                    {
                        await OnUpdateVaultEvent(new VaultLeftEvent { VaultUUID = remEvent.VaultUUID });
                    }
                    else
                    {
                        await OnUpdateVaultEvent(remEvent.VaultUUID);
                    }
                    // The notification list is rebuilt for every partner removal. If the event is
                    // also marked IsForUI, it is rebuilt again below.
                    SimpleIoc.Default.GetInstance<INotificationService>().ReinitList();
                }
                else if (neededEvent is PartnerUpdatedEvent)
                {
                    var remEvent = neededEvent as PartnerUpdatedEvent;
                    await OnUpdateVaultEvent(remEvent.VaultUUID);
                }
                else if (neededEvent is KeyPairUpdatedEvent)
                {
                    // Both key events lock crypto, clear the account and start the deactivation
                    // timer on the dispatcher, and any exception inside is ignored there.
                    await DispatcherHelper.RunAsync(() =>
                    {
                        try
                        {
                            var data = neededEvent;
                            cryptoService.Lock();
                            accountService.ForceClear();
                            messanger.SendEx(AppMessages.AppDeactivatingTimer);
                        }
                        catch { }
                    });
                }
                else if (neededEvent is KeyChainUpdatedEvent)
                {
                    await DispatcherHelper.RunAsync(() =>
                    {
                        try
                        {
                            var data = neededEvent;
                            cryptoService.Lock();
                            accountService.ForceClear();
                            messanger.SendEx(AppMessages.AppDeactivatingTimer);
                        }
                        catch { }
                    });
                }
                else if (neededEvent is TeamMasterSlaveLeavedEvent)
                {
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_MASTER_SLAVE_LEAVED_TITLE".GetLocalizedString());
                    messanger.SendEx(AppMessages.FamilyEdited);
                    ReGenerate();
                }
                else if (neededEvent is TeamSlaveInvitedEvent)
                {
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_SLAVE_INVITED_TITLE".GetLocalizedString());
                    messanger.SendEx(AppMessages.FamilyInitialized);
                    ReGenerate();
                }
                else if (neededEvent is TeamSlaveNewInviteEvent)
                {
                    var service = SimpleIoc.Default.GetInstance<AccountService>();
                    var dialogManager = SimpleIoc.Default.GetInstance<DialogsManager>();
                    // The account status is awaited before the dialog check, so it is refreshed on
                    // both paths.
                    await service.UpdateAccountStatusAsync();
                    // While the devices-overflow dialog is open, the account status is still
                    // updated and the dialog manager leaves that page for the invite; no toast,
                    // family message or regenerate is issued.
                    if (dialogManager.CurrentOpenedDialog != DialogType.DevicesOverflow)
                    {
                        SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_SLAVE_NEW_INVITE_TITLE".GetLocalizedString());
                        messanger.SendEx(AppMessages.FamilyAdded);
                        ReGenerate();
                    }
                    else
                    {
                        messanger.SendEx(AppMessages.UserInvitedToFamilySSE);
                    }
                }
                else if (neededEvent is TeamMasterInviteAcceptedEvent)
                {
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_MASTER_INVITE_ACCEPTED_TITLE".GetLocalizedString());
                    messanger.SendEx(AppMessages.FamilyEdited);
                    ReGenerate();
                }
                else if (neededEvent is TeamMasterInviteDeclinedEvent)
                {
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_MASTER_INVITE_DECLINED_TITLE".GetLocalizedString());
                    messanger.SendEx(AppMessages.FamilyEdited);
                    ReGenerate();
                }
                else if (neededEvent is TeamSlaveRemovedEvent)
                {
                    // FamilyLeaved is sent when the family of another login (its master) dropped
                    // this account; the status and trial refresh run for every removal.
                    if ((neededEvent as TeamSlaveRemovedEvent).MasterUsername != accountService.Login)
                    {
                        messanger.SendEx(AppMessages.FamilyLeaved);
                    }
                    // The status refresh, the trial record update and the toast run in this order
                    // for every removal, each awaited before the next.
                    await accountService.UpdateAccountStatusAsync();
                    await SimpleIoc.Default.GetInstance<ITrialService>().UpdateTrialFreeRecords(false);
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "NOTIFICATION_SLAVE_REMOVED_TITLE".GetLocalizedString());
                    ReGenerate();
                }
                else if (neededEvent is SubscriptionExpired)
                {
                    SimpleIoc.Default.GetInstance<INotificationService>().ShowToastNotification("NOTIFICATION".GetLocalizedString(), "ALERT_SUBSCRIPTION_TITLE".GetLocalizedString());
                    // The toast comes first, then the dialog manager opens the SubscriptionEnded
                    // dialog.
                    SimpleIoc.Default.GetInstance<DialogsManager>().StartSomeDialog(DialogType.SubscriptionEnded);
                }
                // Any handled or unmatched event marked IsForUI rebuilds the notification list,
                // but an exception earlier in the branch skips this step.
                if (neededEvent.IsForUI)
                {
                    SimpleIoc.Default.GetInstance<INotificationService>().ReinitList();
                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
