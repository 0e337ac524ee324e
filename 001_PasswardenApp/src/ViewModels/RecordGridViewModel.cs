/*
 * Backs the grid for one record in view, edit and create modes. It keeps the stored record in
 * RecordType and, while editing, a separate copy in EditingRecordType, which EditBase writes back
 * into RecordType. Commands bound from the view start, cancel or save an edit, and delete,
 * restore, move or sync the record through static services taken from SimpleIoc. Most
 * single-record operations set IsRequesting and wrap the service call in StartRequestUIUpdate and
 * EndRequestUIUpdate, passing the general RPC error on failure, then send messenger notifications
 * so counters and lists refresh. SaveEditInternal chooses Create or Edit using the flag that
 * StartEditCommand sets, and the mass methods group records by vault UUID before calling the
 * services.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.Views;
using Microsoft.Win32;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace Passwarden.App.ViewModels
{
    public class RecordGridViewModel : ViewModelBase
    {
        /// <summary>
        /// These services are shared by every instance and are filled once by the static
        /// constructor, before any instance or static member is used.
        /// </summary>
        private static readonly IMessenger messenger;
        private static readonly IVaultsService vaultsService;
        private static readonly ITrialService trialService;
        private static readonly ICountersService countersService;
        private static readonly SyncService syncService;
        private static readonly IRequestUIService requestUIService;

        /// <summary>
        /// The navigation list item this grid shows. Title, Subtitle, IconSource, Vault, SyncStatus
        /// and the dates are written back to it, so the list reflects saves and moves. Clear sets
        /// it to null.
        /// </summary>
        public InternalNavigationRecordItem InternalNavigationItem { get; private set; }
        public RecordType RecordType { get; set; }
        /// <summary>
        /// Null when no edit is in progress. StartEditCommand sets it to a Copy of RecordType so
        /// the form can change fields without touching the stored record. EditBase moves its
        /// components into RecordType and then clears it.
        /// </summary>
        public RecordType EditingRecordType { get; private set; }

        private string requestText;
        public string RequestText
        {
            get => requestText;
            set => Set(ref requestText, value);
        }

        private bool isRequesting;
        /// <summary>
        /// Set raises PropertyChanged, so the view can show a busy state. Operations set it to true
        /// before a service call and back to false in their finally blocks.
        /// </summary>
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }

        /// <summary>
        /// RecordType starts as the item's own record. After that, only Clear or an outside set of
        /// the public setter replaces it.
        /// </summary>
        public RecordGridViewModel(InternalNavigationRecordItem internalNavigationRecordItem)
        {
            InternalNavigationItem = internalNavigationRecordItem;
            RecordType = internalNavigationRecordItem.RecordType;
        }

        /// <summary>
        /// Decides two things: whether SaveEditInternal calls Create or Edit, and whether Cancel
        /// raises RecordCreationEnd(false) or returns to the View frame. StartEditCommand sets it,
        /// and it is cleared by a cancel or by a successful Create.
        /// </summary>
        private bool isRecordCreation = false;
        public RelayCommand<bool> StartEditCommand
        {
            // The lambda parameter shadows the field of the same name, which is why the field is
            // written through this. Each read of the property builds a new command object.
            get => new RelayCommand<bool>(async (isRecordCreation) =>
            {
                this.isRecordCreation = isRecordCreation;
                EditingRecordType = RecordType.Copy();
                InternalNavigationItem.SetForceFrameContent(GridType.Edit);
            });
        }

        /// <summary>
        /// Re-entry guard shared by MarkAsIrrelevant and SaveEditInternal. While either one runs, a
        /// second call to either returns at once and does nothing. Both reset it in finally, so a
        /// failure does not leave the guard stuck.
        /// </summary>
        bool isInSave = false;

        /// <summary>
        /// Runs once, before the class is first used. Every type resolved here must already be
        /// registered in SimpleIoc. If any call here throws, the runtime reports a
        /// TypeInitializationException on every later use of the class.
        /// </summary>
        static RecordGridViewModel()
        {
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
            countersService = SimpleIoc.Default.GetInstance<ICountersService>();
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
        }

        /// <summary>
        /// Finds the vault with the given UUID and asks the sync service to mark this record as
        /// irrelevant for the component named compName in that vault. It then has the record
        /// regenerated so its derived state reflects the mark.
        /// </summary>
        public async Task MarkAsIrrelevant(string vaultUUID, string compName)
        {
            if (!isInSave)
            {
                try
                {
                    isInSave = true;

                    // First throws when no vault has this UUID. The catch then ends the call with
                    // nothing marked, and finally releases the guard.
                    Vault vault = vaultsService.Vaults.First(cur => cur.VaultUUID == vaultUUID);

                    SyncService syncService = SimpleIoc.Default.GetInstance<SyncService>();
                    syncService.MarkAsIrrelevant(this.RecordType, vault.VaultUUID, compName);
                    syncService.RegenerateRecord(this.RecordType);
                }
                catch (Exception exc)
                {
                }finally
                {
                    isInSave = false;
                }
            }
        }

        /// <summary>
        /// When true, a successful save may offer to open the record's site after a password
        /// change. Both Cancel and Save set it back to false.
        /// </summary>
        public bool openByProblem = false;
        public RelayCommand CancelEditCommand
        {
            get => new RelayCommand(async () =>
            {
                // A record that was never saved has no View frame to return to, so the party that
                // started the creation is told through RecordCreationEnd(false). An existing
                // record simply switches back to View.
                if (isRecordCreation)
                {
                    isRecordCreation = false;
                    if (RecordCreationEnd != null)
                        await RecordCreationEnd.Invoke(false);
                }
                else
                {
                    InternalNavigationItem.SetForceFrameContent(GridType.View);
                }

                // Discarding the copy drops every unsaved change. The next StartEditCommand takes
                // a fresh copy of RecordType.
                EditingRecordType = null;
                openByProblem = false;

                await requestUIService.EndRequestUIUpdate();
            });
        }

        public RelayCommand SaveEditCommand
        {
            get => new RelayCommand(async () =>
            {
                try
                {
                    await SaveEditInternal(openByProblem);
                    // Reached only when SaveEditInternal returns without throwing. That method
                    // catches its own errors, so a normal save always clears the flag.
                    openByProblem = false;
                }
                catch (Exception)
                {
                }
            });
        }

        public RelayCommand SoftDeleteCommand
        {
            get => new RelayCommand(async () =>
            {
                // These four refresh messages go out before SoftDelete shows its confirmation
                // dialog. SoftDelete sends its own Regenerate and UpdateCounters after a
                // successful delete.
                IMessenger messenger = SimpleIoc.Default.GetInstance<IMessenger>();
                messenger.SendEx(AppMessages.UpdateCategoryCounters);
                messenger.SendEx(AppMessages.UpdateTrash);
                messenger.SendEx(AppMessages.UpdateTrialServiceCounter);
                messenger.SendEx(AppMessages.RefreshVaultsCounters);

                await SoftDelete();
            });
        }

        public RelayCommand RestoreCommand
        {
            get => new RelayCommand(async () =>
            {
                await Restore();
            });
        }

        public RelayCommand HardDeleteCommand
        {
            get => new RelayCommand(async () =>
            {
                await HardDelete();
            });
        }

        public RelayCommand MoveToDialogCommand
        {
            get => new RelayCommand(async () =>
            {
                try
                {
                    // The dialog is built for this item. Its ResultObject is the Vault the user
                    // picked, and it stays null when the dialog is dismissed, in which case
                    // nothing moves.
                    MoveToDialog dialog = new MoveToDialog(InternalNavigationItem);
                    await dialog.ShowAsync();

                    if (dialog.ResultObject != null)
                    {
                        await MoveTo(dialog.ResultObject);
                    }
                }catch (Exception exc)
                {
                }
            });
        }

        public RelayCommand SyncCommand
        {
            get => new RelayCommand(async () =>
            {
                try
                {
                    // When the trial limit is exceeded, sync is skipped only if the account status
                    // is known and IsPaidUser is false. With a null AccountStatus the ?. gives
                    // null, which is not == false, so the sync still runs.
                    if (trialService.IsLimitExceeded)
                    {
                        if (SimpleIoc.Default.GetInstance<AccountService>().AccountStatus?.IsPaidUser == false)
                            return;
                    }

                    IsRequesting = true;
                    // Updating is shown while the call runs. Afterwards the status comes from
                    // RecordType.IsSynced: true gives Good, false gives Bad. Any exception from
                    // the call also gives Bad.
                    InternalNavigationItem.SyncStatus = SyncStatus.Updating;
                    await syncService.SyncRecord(InternalNavigationItem.RecordType, InternalNavigationItem.Vault.VaultUUID);
                    InternalNavigationItem.SyncStatus = RecordType.IsSynced ? SyncStatus.Good : SyncStatus.Bad;
                    InternalNavigationItem.UpdateForceFrameContent();
                }
                catch (Exception)
                {
                    InternalNavigationItem.SyncStatus = SyncStatus.Bad;
                }
                finally
                {
                    IsRequesting = false;
                }
            });
        }

        /// <summary>
        /// Raised with false when the edit of an unsaved record is cancelled, and with true after
        /// Create succeeds. Cancel awaits the handler, but Create does not. Clear removes all
        /// handlers.
        /// </summary>
        public event Func<bool, Task> RecordCreationEnd;

        /// <summary>
        /// Decrypts the edit copy's payload for the target vault and reads the JSON array at
        /// components.tags. For each tag not found in the tag input's active collection, it removes
        /// the entry at the same index from the record's tag list and the first same-named tag from
        /// the vault's current tag list. Because the method contains no await, it runs to the end
        /// before SaveEditInternal continues, even though it is async void.
        /// </summary>
        private async void SafeTags(Vault newItemVault, RecordType editingRecordType)
        {
            try
            {
                CryptoService decryptor = SimpleIoc.Default.GetInstance<CryptoService>();

                // The record is passed by ref, so DecryptPayload can replace the local reference.
                // Every later line reads that local rather than the caller's EditingRecordType.
                string decodedPayload = decryptor.DecryptPayload(ref editingRecordType, newItemVault.VaultUUID);
                if (!decodedPayload.IsNullOrEmpty())
                {
                    JObject jObject = JObject.Parse(decodedPayload);
                    // Only the top-level "components" property matters. When it holds "tags", the
                    // tags are read again from the full payload string.
                    foreach (var x in jObject)
                    {
                        if (x.Key == "components")
                        {
                            if (x.Value["tags"] != null)
                            {
                                string tags = ((JObject)(JObject.Parse(decodedPayload))).Value<JObject>("components").Property("tags").Value.ToString();
                                JArray parsedTags = JArray.Parse(tags);
                                List<TagsModelRpc> tagsList = ((JToken)parsedTags).ToObject<List<TagsModelRpc>>();

                                ObservableCollection<TagsModelRpc> activeCollection = RecordGridComponents.TagInput.TagsItemSourse;


                                if (tagsList.Count() > 0)
                                {
                                    int tagsListItemsCount = tagsList.Count();
                                    // Walking from the last index down means RemoveAt(t) on one
                                    // pass never shifts the indices still to be visited. With
                                    // three tags, t runs 2, 1, 0.
                                    for (int t = tagsListItemsCount - 1; t >= 0; t--)
                                    {
                                        TagsModelRpc curArrayItem = new TagsModelRpc()
                                        {
                                            Tag = tagsList[t].Tag,
                                            TagIconColor = TagsToBrush.GetTagIconFromName(tagsList[t].Tag),
                                            VaultUUId = editingRecordType?.RpcRecord.VaultUUID,
                                            RecordUUId = editingRecordType?.RecordUUID
                                        };

                                        TagsModelRpc tag = new TagsModelRpc()
                                        {
                                            Tag = tagsList[t].Tag,
                                            TagIconColor = TagsToBrush.GetTagIconFromName(tagsList[t].Tag),
                                            VaultUUId = editingRecordType?.RpcRecord.VaultUUID,
                                            RecordUUId = editingRecordType?.RecordUUID
                                        };

                                        if (!activeCollection.Contains(tag))
                                        {
                                            // A null tag list is replaced by an empty one and
                                            // nothing is removed. A non-empty list loses the entry
                                            // at index t.
                                            if (editingRecordType.RpcRecord.RecordTagsList != null)
                                            {
                                                if (editingRecordType.RpcRecord.RecordTagsList.Count > 0)
                                                    editingRecordType.RpcRecord.RecordTagsList.RemoveAt(t);
                                            }
                                            else
                                            {
                                                editingRecordType.RpcRecord.RecordTagsList = new List<TagsModelRpc>();
                                            }

                                            if (newItemVault.RpcVault.CurrentVaultTagsList.Count > 0)
                                            {
                                                // First needs a tag with the same name in the
                                                // vault's list. If none matches, the exception ends
                                                // the whole tag scan through the outer catch.
                                                TagsModelRpc item = newItemVault.RpcVault.CurrentVaultTagsList.First(it => it.Tag == curArrayItem.Tag);
                                                newItemVault.RpcVault.CurrentVaultTagsList.Remove(item);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }catch (Exception exc)
            {

            }
        }

        /// <summary>
        /// The component at index 1 of the edit copy holds the UUID of the vault chosen in the
        /// form. Index 0 is the title. A missing edit copy gives null, and null matches no vault.
        /// </summary>
        private bool IsEditingRecordVault(Vault cur)
        {
            return cur.VaultUUID == EditingRecordType?.RecordComponents[1]?.Value?.ToString();
        }
        /// <summary>
        /// A static field, so every grid sees the vault that the most recent SaveEditInternal call
        /// resolved.
        /// </summary>
        public static Vault TestVault;



        /// <summary>
        /// Steps, in order: find the target vault from the edit copy, give a blank title a default,
        /// adjust tags, then Create or Edit. After that it refreshes tags from the saved RecordType
        /// and regenerates reused-password problems on the dashboard. If the edit came from a
        /// problem and a password change was recorded for a URL, it asks whether to open that URL.
        /// </summary>
        public async Task SaveEditInternal(bool openByProblem = false)
        {
            if (!isInSave)
            {
                try
                {
                    isInSave = true;

                    // First throws when no vault matches the chosen UUID. The save then stops
                    // before anything is sent, and the guard is released.
                    var newItemVault = vaultsService.Vaults.First(IsEditingRecordVault);
                    TestVault = newItemVault;

                    // A title that is empty or only whitespace is replaced by a default for the
                    // record's inner type, so the record is saved with a title.
                    if (String.IsNullOrWhiteSpace(EditingRecordType.RecordComponents[0].Value as string))
                        EditingRecordType.RecordComponents[0].Value = RecordGridComponents.FillTitle(EditingRecordType.InnerType);

                    SyncService syncService = SimpleIoc.Default.GetInstance<SyncService>();

                    // This has to run before Create or Edit. Both call EditBase, which moves the
                    // components into RecordType and sets EditingRecordType to null, and this step
                    // needs the edit copy.
                    SafeTags(newItemVault, EditingRecordType);

                    if (isRecordCreation)
                    {
                        await Create(newItemVault);
                    }
                    else
                    {
                        await Edit(newItemVault);
                    }

                    // RecordType holds the saved components by this point, so tags are refreshed
                    // from the stored result rather than from the form.
                    await SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>().OnRefreshTagsFromPayload(RecordType);

                    DashBoardService dashBoardService = DashBoardService.GetDashBoard();
                    dashBoardService.RegenerateReusedProblems();

                    if (openByProblem)
                    {
                        // Both values are read from static members of PayloadGenerator. The prompt
                        // appears only when a URL is present and the password was changed.
                        if (!string.IsNullOrEmpty(PayloadGenerator.url) && PayloadGenerator.passwordChanged)
                        {
                            ModalDialog changeRecordAtUrl = new ModalDialog("",
                                StringExtensions.GetLocalizedString("ALERT_NEW_PASSWORD"),
                                StringExtensions.GetLocalizedString("ALERT_NEW_PASSWORD_BUTTON"),
                                false,
                                StringExtensions.GetLocalizedString("CANCEL"),
                                 "/Resources/passwarden_master_pass_logo.png"
                                );

                            await changeRecordAtUrl.ShowAsync();

                            // Only a confirming answer opens the URL. Dismissing the dialog or
                            // pressing Cancel leaves it closed.
                            if ((bool)changeRecordAtUrl.ResultObject.Result == true)
                            {
                                try
                                {
                                    string url = PayloadGenerator.url;
                                    if (!url.ToLower().StartsWith("https://") && !url.ToLower().StartsWith("http://"))
                                        url = "https://" + url;

                                    Win7Hepler.LaunhcUriFromHelper(new Uri(url));

                                }catch
                                {

                                }
                            }
                        }
                    }
                }
                catch (Exception exc)
                {

                }finally
                {
                    isInSave = false;
                }
            }
        }
    /// <summary>
    /// Deletes the record permanently, but only after the user confirms. On success it sends
    /// UpdateCounters and, for a trial account, recalculates the free-record allowance with
    /// UpdateTrialFreeRecords(false). A false result or an exception ends the request UI with the
    /// general RPC error.
    /// </summary>
    public async Task HardDelete()
        {
            try
            {
                ModalDialog dialog = new ModalDialog(
                    StringExtensions.GetLocalizedString("DELETE_ITEM_DIALOG_TITLE"),
                    StringExtensions.GetLocalizedString("DELETE_ITEM_DIALOG_TEXT"),
                    StringExtensions.GetLocalizedString("DELETE"), false);
                await dialog.ShowAsync();

                // Result is compared with true, so a null result, a false result, or a dialog with
                // no ResultObject all cancel the delete.
                if (dialog.ResultObject == null || dialog.ResultObject.Result != true)
                    return;

                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();

                    if (!await vaultsService.HardDeleteRecord(InternalNavigationItem))
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                    }
                    else
                    {
                        messenger.SendEx(AppMessages.UpdateCounters);
                        if (trialService.IsTrialAccount)
                        {
                            await trialService.UpdateTrialFreeRecords(false);
                        }

                        await requestUIService.EndRequestUIUpdate();
                    }
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Restores several records in one service call. There is no confirmation dialog and no
        /// StartRequestUIUpdate. The finally block updates category counters and sends
        /// UpdateCounters whether the restore worked or not.
        /// </summary>
        public async Task RestoreMass(RecordType[] recordItems)
        {
            try
            {
                IsRequesting = true;
                    if (!await vaultsService.RestoreMassRecord(recordItems))
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                    }
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                countersService.UpdateCategoryCounters();
                messenger.SendEx(AppMessages.UpdateCounters);
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Permanently deletes several records in one service call, without a confirmation dialog.
        /// UpdateCounters is sent in finally, whatever the outcome.
        /// </summary>
        public async Task HardDeleteMass(RecordType[] recordItems)
        {
            try
            {
                IsRequesting = true;
                if (!await vaultsService.HardDeleteMassRecords(recordItems))
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                    IsRequesting = false;
                }

            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                messenger.SendEx(AppMessages.UpdateCounters);
                IsRequesting = false;
            }
        }

        public async Task SoftDeleteMassRecords(RecordType[] recordItems)
        {
            try
            {
                IsRequesting = true;
                DashBoardService dashBoardService = DashBoardService.GetDashBoard();
                ExternalNavigationViewModel externalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

                // One sync call per vault. For example, five records spread over two vaults
                // produce two calls. The ?. selectors put records with no RpcRecord into a single
                // group whose key is null.
                foreach (IGrouping<string, RecordType> group in recordItems.GroupBy(u => u?.RpcRecord?.VaultUUID, v => v))
                {
                    await syncService.SoftRemoveMassRecords(group.ToArray(), group.Key);
                }
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                IsRequesting = false;
                messenger.SendEx(AppMessages.UpdateCounters);
                await requestUIService.EndRequestUIUpdate();
            }
        }

        /// <summary>
        /// Moves the record to trash after the user confirms. On success it removes the record from
        /// the dashboard, may announce that the selected tag is now empty, updates category
        /// counters and sends Regenerate and UpdateCounters.
        /// </summary>
        public async Task SoftDelete()
        {
            try
            {
                ModalDialog dialog = new ModalDialog(StringExtensions.GetLocalizedString("MOVE_TO_TRASH"),
                    StringExtensions.GetLocalizedString("MOVE_ITEM_TO_TRASH_DIALOG_TEXT"),
                    StringExtensions.GetLocalizedString("MOVE_TO_TRASH"),
                    false);
                await dialog.ShowAsync();

                if (dialog.ResultObject == null || dialog.ResultObject.Result != true)
                    return;

                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();

                    // On failure the method returns here, before the dashboard, tag and counter
                    // updates below.
                    if (!await vaultsService.SoftDeleteRecord(InternalNavigationItem))
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                        return;
                    }

                DashBoardService dashBoardService = DashBoardService.GetDashBoard();
                dashBoardService.RemoveRecord(InternalNavigationItem.RecordType.RecordUUID);

                var tagsVM = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

                ExternalNavigationTag currentITem = null;
                currentITem = tagsVM.TagsItem.SelectedTag;

                if (currentITem != null)
                {
                    // The selected tag's count is read before the Regenerate and UpdateCounters
                    // messages below. So a count of 1 or less means the record just trashed was
                    // the only item counted under that tag.
                    if (currentITem.ItemsCount <= 1)
                        messenger.SendEx(AppMessages.VaultSoftDeleted, RecordType.RpcRecord.VaultUUID);
                }

                countersService.UpdateCategoryCounters();
                messenger.SendEx(AppMessages.Regenerate);
                messenger.SendEx(AppMessages.UpdateCounters);

                await requestUIService.EndRequestUIUpdate();
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Restores this record from trash, with no confirmation. On success it updates category
        /// counters and sends Regenerate and UpdateCounters. On failure it ends the request UI with
        /// the general RPC error.
        /// </summary>
        public async Task Restore()
        {
            try
            {
                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();

                    if (!await vaultsService.RestoreRecord(InternalNavigationItem))
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                        return;
                    }

                    countersService.UpdateCategoryCounters();

                    messenger.SendEx(AppMessages.Regenerate);
                    messenger.SendEx(AppMessages.UpdateCounters);
                    await requestUIService.EndRequestUIUpdate();

                IsRequesting = false;
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                IsRequesting = false;
            }
        }

        public async Task Edit(Vault newItemVault)
        {
            IsRequesting = true;
            requestUIService.StartRequestUIUpdate();

            // Compares the vault stored in the saved record with the target vault. EditRecord
            // receives the new vault UUID only when they differ, and null when the record stays in
            // its vault.
            var isVaultChanged = RecordType.RecordComponents[1].Value?.ToString() != newItemVault.VaultUUID;

            var editedRecordType = EditingRecordType;
            // The copy has to be taken before EditBase, because EditBase overwrites
            // RecordType.RecordComponents with the edited values. The copy is what allows the
            // rollback below.
            var savedRecordType = RecordType.Copy();
            EditBase();

            bool isEdited;
            try
            {
                // By this point RecordType already holds the edited components, so the service
                // saves the edited record. An exception is treated the same as a false result.
                isEdited = await vaultsService.EditRecord(InternalNavigationItem, RecordType, isVaultChanged ? newItemVault.VaultUUID : null);
            }
            catch (Exception)
            {
                isEdited = false;
            }

            if (!isEdited)
            {
                // Puts the stored values back and keeps the edited copy for another save.
                EditingRecordType = savedRecordType;
                // Running EditBase with the saved copy writes the old components back into
                // RecordType and resets the item's title, subtitle and icon.
                EditBase();
                EditingRecordType = editedRecordType;
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                IsRequesting = false;

                return;
            }

            if(InternalNavigationItem != null)
            {
                // The item takes its sync state, vault and update date from the saved record, and
                // its frame returns to View.
                InternalNavigationItem.SyncStatus = RecordType.IsSynced ? SyncStatus.Good : SyncStatus.Bad;
                InternalNavigationItem.Vault = newItemVault;
                InternalNavigationItem.UpdatedDate = RecordType.UpdatedDateTime;
                InternalNavigationItem.SetLazyFrameContent(GridType.View);
            }

            // Only a vault change moves the item between parent lists and changes the category
            // counts.
            if (isVaultChanged)
            {
                if(InternalNavigationItem != null)
                    ItemsSourceHelper.UpdateParentVaultItemsSourceIfRecordVaultChanged(InternalNavigationItem);

                countersService.UpdateCategoryCounters();
            }

            await requestUIService.EndRequestUIUpdate();
            IsRequesting = false;
        }

        /// <summary>
        /// Moves the stored record, with no edit copy, into another vault by calling EditRecord.
        /// The new UUID is passed only when the vault really differs. A false result is turned into
        /// an exception so that it takes the catch block's error path.
        /// </summary>
        public async Task MoveTo(Vault newItemVault)
        {
            try
            {
                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();
                if (!await vaultsService.EditRecord(InternalNavigationItem,
                 RecordType,
                 newItemVault.VaultUUID != InternalNavigationItem.Vault.VaultUUID ? newItemVault.VaultUUID : null))
                {
                    throw new Exception();
                }

                InternalNavigationItem.Vault = newItemVault;
                ItemsSourceHelper.UpdateParentVaultItemsSourceIfRecordVaultChanged(InternalNavigationItem);

                countersService.UpdateCategoryCounters();

                // On success the request UI is not ended here. That step is handed, together with
                // the tag refresh and invite update messages, to the action stored on the sync
                // service.
                syncService.UpdateTagsAction = () =>
                {
                    messenger.SendEx(AppMessages.OnRefreshTagsFromPayload);
                    messenger.SendEx(AppMessages.SSEFastInviteUpdate);

                    _ = requestUIService.EndRequestUIUpdate();
                };

                messenger.SendEx(AppMessages.Regenerate);
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Moves several records to one vault. It makes one EditMassRecordsRecord call per source
        /// vault, then points every item at the new vault and moves it to that vault's list. There
        /// is no StartRequestUIUpdate, and the service results are not checked.
        /// </summary>
        public async Task MassMoveTo(InternalNavigationRecordItem[] recordItems, Vault newItemVault)
        {
            try
            {
                IsRequesting = true;
                List<RecordType> selectedRecords = new List<RecordType>();
                foreach(InternalNavigationRecordItem record in recordItems)
                {
                    selectedRecords.Add(record.RecordType);
                }

                // Records are grouped by their current vault UUID. For example, three records from
                // vault A and two from vault B produce two calls, each one targeting newItemVault.
                foreach (IGrouping<string, RecordType> group in selectedRecords.GroupBy(u => u.RpcRecord.VaultUUID, v => v))
                {
                    await vaultsService.EditMassRecordsRecord(group.ToArray(), newItemVault);
                }

                    foreach(InternalNavigationRecordItem record in recordItems)
                    {
                        record.Vault = newItemVault;
                        ItemsSourceHelper.UpdateParentVaultItemsSourceIfRecordVaultChanged(record);
                    }
            }
            catch (Exception exc)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Sends a new record to the chosen vault. The item's vault is set first, and EditBase
        /// moves the form values into RecordType before CreateRecord is called. After success the
        /// item gets its dates and sync state, counters update, a trial account's allowance is
        /// recalculated and RecordCreationEnd(true) is raised.
        /// </summary>
        public async Task Create(Vault newItemVault)
        {
            try
            {
                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();
                InternalNavigationItem.Vault = newItemVault;

                var editedRecordType = EditingRecordType;
                EditBase();

                    if (!await vaultsService.CreateRecord(InternalNavigationItem.Vault, RecordType))
                    {
                        // Keeps the edited copy for another save.
                        EditingRecordType = editedRecordType;
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                        return;
                    }

                    // Cleared once saved so that a later Cancel or Save treats this item as existing.
                    isRecordCreation = false;

                    InternalNavigationItem.SyncStatus = RecordType.IsSynced ? SyncStatus.Good : SyncStatus.Bad;
                    InternalNavigationItem.CreatedDate = RecordType.CreatedDateTime;
                    InternalNavigationItem.UpdatedDate = RecordType.UpdatedDateTime;
                    InternalNavigationItem.SetLazyFrameContent(GridType.View);
                    countersService.UpdateCategoryCounters();

                    if (trialService.IsTrialAccount)
                    {
                        await trialService.UpdateTrialFreeRecords(false);
                    }


                // Not awaited. The request UI ends and IsRequesting clears without waiting for the
                // handlers to finish.
                RecordCreationEnd?.Invoke(true);
                await requestUIService.EndRequestUIUpdate();
                IsRequesting = false;
            }
            catch (Exception exc)
            {
                // An exception ends the request with the RPC error and clears IsRequesting.
                Debugger.Break();
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                IsRequesting = false;
            }
        }

        /// <summary>
        /// Copies the edit copy's components into RecordType and refreshes the item's title
        /// (component 0), subtitle and icon. It then sets EditingRecordType to null. If
        /// EditingRecordType is null on entry, the first line throws, nothing changes, and the
        /// catch breaks into an attached debugger.
        /// </summary>
        private void EditBase()
        {
            try
            {
                RecordType.RecordComponents = EditingRecordType.RecordComponents;
                InternalNavigationItem.Title = RecordType.RecordComponents[0].Value as string;
                InternalNavigationItem.Subtitle = RecordTypeHelper.GetSubtitleIfExist(RecordType);
                InternalNavigationItem.IconSource = IconsHelper.GetDrawingImage(RecordType.IconKey);

                EditingRecordType = null;
            }
            catch (Exception exc)
            {
                Debugger.Break();
            }
        }

        /// <summary>
        /// Call this when the grid is discarded. It drops the creation handlers, the item and both
        /// records, and unregisters every messenger handler for this instance. After this, methods
        /// that read InternalNavigationItem or RecordType have nothing to work on.
        /// </summary>
        public void Clear()
        {
            RecordCreationEnd = null;
            InternalNavigationItem = null;
            RecordType = null;
            EditingRecordType = null;

            messenger.Unregister(this);
        }
    }
}
