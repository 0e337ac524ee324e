/*
 * View model behind a single vault's settings grid: it tracks the vault's name, its partner and
 * invite lists, the current user's role, and commands for inviting, sharing, deleting, resending,
 * changing roles, trashing, restoring, leaving and syncing. The constructor binds to a Vault from
 * the navigation item, copies its pending and user collections, and subscribes to name-change and
 * messenger notifications. Commands call the static vaults, sync and trial services, then refresh
 * the lists, toggle busy flags and report outcomes through the request UI service and messenger.
 * InitInvites and SSEUpdate rebuild the member lists from server data. Clear is the teardown that
 * undoes the constructor's subscriptions.
 */
namespace Passwarden.App.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Threading.Tasks;
    using System.Windows;
    using Passwarden.App.AppServices;
    using Passwarden.App.Helpers;
    using Passwarden.App.Models;
    using Passwarden.App.Views;
    using GalaSoft.MvvmLight;
    using RpcClientExtended.DataObjects;
    using MetroLog;
    using GalaSoft.MvvmLight.Command;
    using GalaSoft.MvvmLight.Messaging;
    using GalaSoft.MvvmLight.Ioc;
    using RpcClient.Rpc;
    using Passwarden.App.Helpers.DashBoard;

    public class VaultGridViewModel : ViewModelBase
    {
        /// <summary>
        /// Services are static and resolved once by the static constructor, so every instance
        /// shares them and they must be registered in SimpleIoc before this type is first touched.
        /// </summary>
        private static IMessenger messenger;
        private static IVaultsService vaultsService;
        private static ICountersService countersService;
        private static IRequestUIService requestUIService;
        private static SyncService syncService;
        private static ITrialService trialService;
        /// <summary>
        /// Stored in a field rather than written inline so the exact same delegate can be removed
        /// from the vault's NameChanged event in the Vault setter and in Clear.
        /// </summary>
        private Action onVaultNameChangedHandler;

        // Vault data

        private Vault vault;
        private string vaultName;
        private string title;

        // Users data

        public static User GlobalCurrentUser;

        /// <summary>
        /// Looks up the MetroLog logger from the default log manager on each access instead of
        /// caching it.
        /// </summary>
        private MetroLog.ILogger Logger
        {
            get
            {
                return LogManagerFactory.DefaultLogManager.GetLogger<VaultGridViewModel>();
            }
        }

        public InternalNavigationVaultItem VaultItem { get; private set; }

        /// <summary>
        /// Moves the name-change subscription to the new vault, so a vault that was replaced can no
        /// longer rewrite this Title.
        /// </summary>
        public Vault Vault
        {
            get
            {
                return vault;
            }

            set
            {
                if (vault != null)
                {
                    vault.NameChanged -= onVaultNameChangedHandler;
                }

                vault = value;
                vault.NameChanged += onVaultNameChangedHandler;
            }
        }

        public string VaultName
        {
            get
            {
                return vaultName;
            }

            set
            {
                Set(ref vaultName, value);
            }
        }

        /// <summary>
        /// Setting Title also sets VaultName, and ChangeVaultName compares new names against
        /// VaultName, so both stay equal whether the name comes from the vault's event or from a
        /// rename.
        /// </summary>
        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                Set(ref title, value);
                VaultName = title;
            }
        }

        /// <summary>
        /// Each assignment also overwrites the static GlobalCurrentUser, so that value always
        /// belongs to whichever instance set its CurrentUser last.
        /// </summary>
        public User CurrentUser
        {
            get
            {
                return currentUser;
            }

            set
            {
                Set(ref currentUser, value);
                GlobalCurrentUser = value;
            }
        }

        public ObservableCollection<InviteItem> Invites
        {
            get
            {
                return invites;
            }

            set
            {
                Set(ref invites, value);
            }
        }

        public InviteItem CurInviteInput
        {
            get
            {
                return curInviteInput;
            }

            set
            {
                Set(ref curInviteInput, value);
            }
        }

        public bool IsInviteEnabled
        {
            get
            {
                return isInviteEnabled;
            }

            set
            {
                Set(ref isInviteEnabled, value);
            }
        }

        public ObservableCollection<User> PendingActions
        {
            get
            {
                return pendingActions;
            }

            set
            {
                Set(ref pendingActions, value);
            }
        }

        public ObservableCollection<User> Users
        {
            get
            {
                return users;
            }

            set
            {
                Set(ref users, value);
            }
        }

        public List<AccessTypeComboItem> AccessTypeComboItems
        {
            get
            {
                return accessTypeComboItems;
            }

            set
            {
                Set(ref accessTypeComboItems, value);
            }
        }

        public bool IsLeaveEnabled
        {
            get
            {
                return isLeaveEnabled;
            }

            set
            {
                Set(ref isLeaveEnabled, value);
            }
        }

        public bool IsRequesting
        {
            get
            {
                return isRequesting;
            }

            set
            {
                Set(ref isRequesting, value);
            }
        }

        public string VaultOwner
        {
            get
            {
                return vaultOwner;
            }

            set
            {
                Set(ref vaultOwner, value);
            }
        }

        public bool IsPendingListVisible
        {
            get
            {
                return isPendingListVisible;
            }

            set
            {
                Set(ref isPendingListVisible, value);
            }
        }

        public bool IsGuest
        {
            get
            {
                return isGuest;
            }

            set
            {
                Set(ref isGuest, value);
            }
        }

        public bool IsUsersListVisible
        {
            get
            {
                return isUsersListVisible;
            }

            set
            {
                Set(ref isUsersListVisible, value);
            }
        }

        public bool IsGuestTextShow
        {
            get
            {
                return isGuestTextShow;
            }

            set
            {
                Set(ref isGuestTextShow, value);
            }
        }

        public bool IsPaidGuest
        {
            get
            {
                return isPaidGuest;
            }

            set
            {
                Set(ref isPaidGuest, value);
            }
        }

        public bool HasUserSubscription
        {
            get
            {
                return hasUserSubscription;
            }

            set
            {
                Set(ref hasUserSubscription, value);
            }
        }

        /// <summary>
        /// Resolves the shared services once per application domain, before the first instance is
        /// built.
        /// </summary>
        static VaultGridViewModel()
        {
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            countersService = SimpleIoc.Default.GetInstance<ICountersService>();
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
        }

        public VaultGridViewModel(InternalNavigationVaultItem vaultItem, User user)
        {
            // Must be assigned before Vault is set on the next lines, because the Vault setter
            // subscribes this delegate to the vault's NameChanged event.
            onVaultNameChangedHandler = () => Title = vault.Name;

            VaultItem = vaultItem;
            Vault = vaultItem.Vault;
            Title = Vault.Name;
            IsUsersListVisible = false;
            // Server push updates for a vault arrive as RpcVault payloads handled by SSEUpdate,
            // and account status changes refresh HasUserSubscription; Clear unregisters both.
            messenger.Subscribe<AppMessages, RpcVault>(AppMessages.SSEVaultUpdateCurrentUser, this, SSEUpdate);
            messenger.Subscribe(AppMessages.AccountStatusChanged, this, AccountStatusChanged);

            try
            {
                CurrentUser = user;
            }
            catch (Exception)
            {
            }

            CurrentUser = user;

            PendingActions = Vault.PendingActions;
            // The handler is attached to the collection instance taken from Vault, so the pending
            // list shows only while it has at least one entry.
            PendingActions.CollectionChanged += (s, e) => IsPendingListVisible = PendingActions.Count > 0;
            IsPendingListVisible = PendingActions.Count > 0;

            Users = Vault.Users;
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();

            VaultOwner = Vault.Owner;

            IsGuest = false;
            IsPaidGuest = false;
            // Only the owner gets IsLeaveEnabled false, and the trash, restore and hard-delete
            // commands run only when IsLeaveEnabled is false; other users keep the field's default
            // of true.
            if (user.Email == Vault.Owner)
            {
                IsLeaveEnabled = false;
            }

            AccessTypeComboItems = AccessTypeComboItem.List;
            CurInviteInput = new InviteItem();
            // When no invites are queued, UpdateIsInviteEnabled uses this input item's validity,
            // so its validation events must also trigger a refresh.
            CurInviteInput.AfterVailidation += InviteItem_AfterVailidation;

            Invites = new ObservableCollection<InviteItem>();
            Invites.CollectionChanged += Invites_CollectionChanged;

            foreach (var invite in Invites)
            {
                invite.AfterVailidation += InviteItem_AfterVailidation;
            }

            UpdateIsInviteEnabled();

            if (Users.Count > 0)
            {
                IsUsersListVisible = true;
            }

            // Any subscription type other than FreeUser counts as a subscription;
            // AccountStatusChanged repeats this check when the account changes.
            HasUserSubscription = accountService.CurrentUserSubscriptionType != SubscriptionType.FreeUser;
        }

        /// <summary>
        /// Empties both member lists, calling Clear on each User before it is removed, then
        /// rebuilds Users from the vault's server partners. Pending entries and invite-only users
        /// are not restored, so after this only partners remain.
        /// </summary>
        internal void ClearInvites()
        {
            if (Users != null)
            {
                foreach (var user in Users)
                {
                    user.Clear();
                }

                Users.Clear();
            }

            if (PendingActions != null)
            {
                foreach (var user in PendingActions)
                {
                    user.Clear();
                }

                PendingActions.Clear();
            }

            ReinitVaultMembers();
        }

        /// <summary>
        /// Adds each server partner except the owner whose username matches no existing Email in
        /// Users. Example: partners owner, a and b with Users holding a adds only b. The current
        /// user's access type is refreshed only when that user is among the newly added entries.
        /// </summary>
        private void ReinitVaultMembers()
        {
            foreach (var user in Vault.RpcVault.Partners.Where(i => i.Username != Vault.Owner))
            {
                if (!Users.Any(i => i.Email.CompareTo(user.Username) == 0))
                {
                    Users.Add(new User(user));
                    if (user.Username == CurrentUser.Email)
                    {
                        CurrentUser.AccessType = PermissionMaskHelper.GetAccessTypeFromMask((ulong)user.PermissionMask);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds invite state from server invite records. PendingActions is emptied first, but
        /// Users is not, so matching entries are replaced by invite ID rather than duplicated.
        /// ReinitVaultMembers then adds partners that are still missing.
        /// </summary>
        public async Task InitInvites(VaultInviteData[] inviteData)
        {
            PendingActions.Clear();
            foreach (var item in inviteData)
            {
                if (item.InviteStatusId == 2) // InviteSent
                {
                    var userToShare = new User { Email = item.InviteeEmail, AccessType = PermissionMaskHelper.GetAccessTypeFromMask(item.PermissionMask), UserInviteID = item.ID, InviteStatusId = InviteStatus.Pending };
                    // Invites in status 2 are connected right away. On success the user goes into
                    // Users, with ShareInternal having marked it InviteSent. On failure it goes
                    // into PendingActions, where ShareCommand or DeleteUserCommand can handle it.
                    if (await ShareInternal(userToShare))
                    {
                        // In order to clean all events previous object has
                        var cur = Users.FirstOrDefault(i => i.UserInviteID == item.ID);
                        if (cur != null)
                        {
                            cur.Clear();
                            Users.Remove(cur);
                        }

                        Users.Add(userToShare);
                        if (Users.Count > 0)
                        {
                            IsUsersListVisible = true;
                        }
                    }
                    else
                    {
                        // PendingActions was cleared at the top of this method, so this removal
                        // only affects a duplicate invite ID earlier in the same inviteData array.
                        var cur = PendingActions.FirstOrDefault(i => i.UserInviteID == item.ID);
                        if (cur != null)
                        {
                            PendingActions.Remove(cur);
                        }

                        PendingActions.Add(userToShare);
                    }

                    continue;
                }

                // In order to clean all events previous object has
                var currentUser = Users.FirstOrDefault(i => i.UserInviteID == item.ID);
                if (currentUser != null)
                {
                    currentUser.Clear();
                    Users.Remove(currentUser);
                }

                // Every other status is cast straight to InviteStatus and shown with resend
                // enabled; the block after this one may disable resend or delay it.
                var user = new User { Email = item.InviteeEmail, AccessType = PermissionMaskHelper.GetAccessTypeFromMask(item.PermissionMask), UserInviteID = item.ID, InviteStatusId = (InviteStatus)item.InviteStatusId, IsResendInviteEnabled = true };

                Users.Add(user);

                // Age of the invite's last update in UTC. Example: updated 20 seconds ago with
                // SendCounter 3 gives a 40 second timer before resend opens again. A counter of 5
                // disables resend whatever the age. An age of a minute or more leaves resend
                // enabled with no timer.
                var timeGap = DateTime.Now.ToUniversalTime() - UITypesSerializer.UnixTimeStampToUniversalDateTime(item.UpdatedAtUnix);
                if (item.SendCounter == 5)
                {
                    user.IsResendInviteEnabled = false;
                }
                else if (timeGap < TimeSpan.FromMinutes(1))
                {
                    user.SetResendTimerInterval(TimeSpan.FromMinutes(1) - timeGap);
                    user.StartResendTimer();
                }
            }

            ReinitVaultMembers();
        }

        public RelayCommand InviteCommand
        {
            get
            {
                // Each read of the property builds a new command. Every queued invite is sent in
                // one call, and every address gets VIEWER access here.
                return new RelayCommand(async () =>
                {
                    List<(string, AccessType)> parts = new List<(string, AccessType)>(Invites.Count);

                    for (int i = 0; i < Invites.Count; ++i)
                    {
                        parts.Add((Invites[i].Email, AccessType.VIEWER));
                    }

                    try
                    {
                        var invData = await vaultsService.SendInvitesToUsersFromVault(parts.ToArray(), Vault);

                        // Results are matched to queued invites by InviteeEmail. Successful ones
                        // leave Invites, and failed ones stay queued so they can be edited and
                        // sent again.
                        for (var i = 0; i < invData.Length; i++)
                        {
                            var item = invData[i];
                            if (item.Success)
                            {
                                Invites.Remove(Invites.First(invite => invite.Email == item.InviteeEmail));
                                // Status 2 follows the same connect-or-pend path as InitInvites.
                                // Status 1 is shown as NotInPw and any other status as InviteSent,
                                // both with resend enabled.
                                if (item.InviteStatusId == 2)
                                {
                                    var userToShare = new User { Email = item.InviteeEmail, AccessType = PermissionMaskHelper.GetAccessTypeFromMask(item.PermissionMask), UserInviteID = item.ID, InviteStatusId = InviteStatus.Pending };
                                    var result = await ShareInternal(userToShare);
                                    if (result)
                                    {
                                        Users.Add(userToShare);
                                    }
                                    else
                                    {
                                        PendingActions.Add(userToShare);
                                    }

                                    if (Users.Count > 0)
                                    {
                                        IsUsersListVisible = true;
                                    }
                                }
                                else
                                {
                                    if (item.InviteStatusId == 1)
                                    {
                                        Users.Add(new User { AccessType = PermissionMaskHelper.GetAccessTypeFromMask(item.PermissionMask), Email = item.InviteeEmail, UserInviteID = item.ID, InviteStatusId = InviteStatus.NotInPw, IsResendInviteEnabled = true });
                                    }
                                    else
                                    {
                                        Users.Add(new User { AccessType = PermissionMaskHelper.GetAccessTypeFromMask(item.PermissionMask), Email = item.InviteeEmail, UserInviteID = item.ID, InviteStatusId = InviteStatus.InviteSent, IsResendInviteEnabled = true });
                                    }
                                }
                            }

                            if (!item.Success && item.Errors != null)
                            {
                                foreach (var err in item.Errors)
                                {
                                    // Only error codes 1022 and 1023 produce a message, which
                                    // names the address as already invited; other error codes on a
                                    // failed item are not reported.
                                    if (err.Code == 1022 || err.Code == 1023)
                                    {
                                        await requestUIService.EndRequestUIUpdate($"{RequestUIHelper.AlreadyInvitedUsers} {item.InviteeEmail}");
                                    }
                                }
                            }
                        }
                    }
                    catch (ResponseException)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                        return;
                    }
                    catch (Exception)
                    {
                        // The RPC error text is shown only when the vault is known to be unsynced.
                        // A null vault or unknown sync state falls through to the base error.
                        if (vault?.RpcVault?.IsSynced == false)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        }
                        else
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                        }

                        return;
                    }
                });
            }
        }

        public RelayCommand<User> ShareCommand
        {
            get
            {
                // Connects a pending user and moves it from PendingActions to Users. If the call
                // throws, the user stays pending and the busy flag is still cleared in finally.
                return new RelayCommand<User>(async (user) =>
                {
                    try
                    {
                        user.IsRequesting = true;
                        await vaultsService.ConnectSharedVault(user.UserInviteID, user.AccessType, Vault);
                        user.InviteStatusId = InviteStatus.InviteSent;
                        PendingActions.Remove(user);
                        Users.Add(user);
                    }
                    catch (Exception)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                    }
                    finally
                    {
                        user.IsRequesting = false;
                    }
                });
            }
        }

        public RelayCommand<User> DeleteUserCommand
        {
            get
            {
                return new RelayCommand<User>(async (user) =>
                {
                    try
                    {
                        var dialog = new ModalDialog(
                            StringExtensions.GetLocalizedString("USER_DELETE_MODAL_TITLE"),
                            StringExtensions.GetLocalizedString("USER_DELETE_MODAL_TEXT"),
                            StringExtensions.GetLocalizedString("DELETE"),
                            false);
                        await dialog.ShowAsync();
                        // A missing ResultObject counts as cancel, so only an explicit true result
                        // continues.
                        bool dialogResult = dialog.ResultObject?.Result == true;

                        if (dialogResult == true)
                        {
                            user.IsDeleting = true;

                            // Pending users only need their invite cancelled. In Users, only
                            // Confirmed members are removed from the vault, and anyone else still
                            // has an invite to cancel.
                            if (PendingActions.Contains(user))
                            {
                                await vaultsService.CancelInviteForUser(user, Vault.VaultUUID);
                                PendingActions.Remove(user);
                            }
                            else if (Users.Contains(user))
                            {
                                if (user.InviteStatusId == InviteStatus.Confirmed)
                                {
                                    await vaultsService.DeleteUserFromVault(user, Vault);
                                }
                                else
                                {
                                    await vaultsService.CancelInviteForUser(user, Vault.VaultUUID);
                                }

                                user.Clear();
                                Users.Remove(user);
                            }

                            // Deleting your own entry means you no longer belong to the vault, so
                            // this sends VaultLeaved exactly as LeaveVaultCommand does.
                            if (user.Email == CurrentUser.Email)
                            {
                                messenger.SendEx(AppMessages.VaultLeaved, Vault.VaultUUID);
                            }
                        }
                    }
                    catch (Exception)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                    }
                    finally
                    {
                        user.IsDeleting = false;
                    }
                });
            }
        }

        public RelayCommand<User> ResendInviteCommand
        {
            get
            {
                // Resend reports the server's send count. A count of 5 turns resend off, and any
                // other successful count starts the user's resend timer.
                return new RelayCommand<User>(async (user) =>
                {
                    try
                    {
                        user.IsRequesting = true;
                        var inviteResp = await vaultsService.ResendInviteToUser(user, Vault.VaultUUID);
                        if (!inviteResp.Success)
                        {
                            if (inviteResp.SendCounter == 5)
                            {
                                user.IsResendInviteEnabled = false;
                            }

                            // This plain Exception is not a ResponseException, so an unsuccessful
                            // response ends in the BaseError branch below.
                            throw new Exception();
                        }
                        else
                        {
                            if (inviteResp.SendCounter == 5)
                            {
                                user.IsResendInviteEnabled = false;
                            }
                            else
                            {
                                user.StartResendTimer();
                            }
                        }
                    }
                    catch (ResponseException e)
                    {
                        // A 403 response shows the resend-limit message; every other response code
                        // shows the generic invite error.
                        if (e.ResponseCode == 403)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.ResendInviteLimitReached);
                        }
                        else
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                        }

                        return;
                    }
                    catch (Exception)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                        return;
                    }
                    finally
                    {
                        user.IsRequesting = false;
                    }
                });
            }
        }

        public RelayCommand<User> UserAccessTypeChangedCommand
        {
            get
            {
                // Handles a role picked in the combo. PrevAccessType holds the last value the
                // server accepted, and it is the baseline for both the no-change check and the
                // rollback.
                return new RelayCommand<User>(async (user) =>
                {
                    try
                    {
                        if (user.AccessType == user.PrevAccessType)
                        {
                            isAccessTypeRetrieving = false;
                            return;
                        }
                        else
                        {
                            // A failed change below sets isAccessTypeRetrieving and writes
                            // PrevAccessType back into AccessType; the call that write-back
                            // re-triggers returns at the equality check above, which clears the
                            // flag, and this branch keeps any other rollback from being sent.
                            if (isAccessTypeRetrieving)
                            {
                                isAccessTypeRetrieving = false;
                                return;
                            }
                        }

                        user.IsRoleChanging = true;

                        // Confirmed members change permission on the vault itself; anyone else
                        // changes it on their invite. A false result from the invite call becomes
                        // an exception, so it takes the same rollback path as a thrown error.
                        if (user.InviteStatusId == InviteStatus.Confirmed)
                        {
                            await vaultsService.ChangePermissionForVaultUser(user, Vault);
                        }
                        else
                        {
                            if (!await vaultsService.ChangePermissionForVaultInvite(user, Vault))
                            {
                                throw new Exception("Cannot change permission for invite");
                            }
                        }

                        // Adds any partners still missing from Users after the permission change
                        // on the server.
                        ReinitVaultMembers();

                        // Only reached after the server accepts the change, so it becomes the new
                        // baseline for later rollbacks.
                        user.PrevAccessType = user.AccessType;
                    }
                    catch (Exception)
                    {
                        isAccessTypeRetrieving = true;
                        user.AccessType = user.PrevAccessType;
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                    }
                    finally
                    {
                        user.IsRoleChanging = false;
                    }
                });
            }
        }

        public RelayCommand SoftDeleteCommand
        {
            get
            {
                // Offered to the owner alone, as Leave is to partners: the server refuses a partner.
                return new RelayCommand(async () =>
                {
                    var dialog = new ModalDialog(
                        StringExtensions.GetLocalizedString("MOVE_TO_TRASH"),
                        StringExtensions.GetLocalizedString("REMOVE_VAULT"),
                        StringExtensions.GetLocalizedString("MOVE_TO_TRASH"),
                        false);
                    await dialog.ShowAsync();
                    bool dialogResult = dialog.ResultObject?.Result == true;

                    if (dialogResult == true)
                    {
                        IsRequesting = true;
                        requestUIService.StartRequestUIUpdate();

                        // Soft delete cache
                        var dashboard = DashBoardService.GetDashBoard();
                        // The dashboard cache entry is removed before the server call is made.
                        dashboard.RemoveVault(Vault.RpcVault);

                        // actual delete
                        var vaultSoftDeleted = await vaultsService.SoftDeleteVault(Vault);
                        if (vaultSoftDeleted == false)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                            IsRequesting = false;
                            return;
                        }

                        // On success the navigation item takes the vault's new update time and
                        // switches its frame to the trash grid.
                        VaultItem.UpdatedDate = Vault.RpcVault.UpdatedDateTime;
                        VaultItem.SetLazyFrameContent(GridType.Trash);

                        messenger.SendEx(AppMessages.VaultSoftDeleted, Vault.VaultUUID);
                        messenger.SendEx(AppMessages.UpdateCounters);

                        await requestUIService.EndRequestUIUpdate();

                        IsRequesting = false;
                    }
                }, () => !IsLeaveEnabled);
            }
        }

        public RelayCommand RestoreCommand
        {
            get
            {
                // Restore asks for no confirmation. On success the item gets the normal vault icon
                // and the edit grid again, and counters are refreshed before VaultRestored is
                // sent.
                return new RelayCommand(async () =>
                {
                    IsRequesting = true;
                    requestUIService.StartRequestUIUpdate();

                    if (!await vaultsService.RestoreVault(Vault))
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                        return;
                    }

                    VaultItem.UpdatedDate = Vault.RpcVault.UpdatedDateTime;
                    VaultItem.IconSource = IconsHelper.GetDrawingImage("VaultItemIcon");
                    VaultItem.SetLazyFrameContent(GridType.Edit);

                    messenger.SendEx(AppMessages.UpdateCounters);
                    messenger.SendEx(AppMessages.VaultRestored, Vault.VaultUUID);

                    await requestUIService.EndRequestUIUpdate();

                    IsRequesting = false;
                }, () => !IsLeaveEnabled);
            }
        }

        public RelayCommand HardDeleteCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    var dialog = new ModalDialog(
                        StringExtensions.GetLocalizedString("DELETE_VAULT_DIALOG_TITLE"),
                        StringExtensions.GetLocalizedString("DELETE_VAULT_DIALOG_TEXT"),
                        StringExtensions.GetLocalizedString("DELETE"),
                        false);
                    await dialog.ShowAsync();
                    bool dialogResult = dialog.ResultObject?.Result == true;

                    if (dialogResult == true)
                    {
                        IsRequesting = true;
                        requestUIService.StartRequestUIUpdate();

                        // actual delete
                        var vaultDeleted = await vaultsService.HardDeleteVault(Vault);
                        if (vaultDeleted == false)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                            IsRequesting = false;
                            return;
                        }

                        messenger.SendEx(AppMessages.UpdateCounters);

                        // Trial accounts also refresh their free-record state after a vault is
                        // deleted permanently.
                        if (trialService.IsTrialAccount)
                        {
                            await trialService.UpdateTrialFreeRecords(false);
                        }

                        await requestUIService.EndRequestUIUpdate();

                        IsRequesting = false;
                    }
                }, () => !IsLeaveEnabled);
            }
        }

        public RelayCommand LeaveVaultCommand
        {
            get
            {
                // Unlike the three owner commands, this one has no can-execute check and reuses
                // the move-to-trash dialog strings. Any exception ends in the base error, with the
                // busy flag cleared.
                return new RelayCommand(async () =>
                {
                    var dialog = new ModalDialog(
                        StringExtensions.GetLocalizedString("MOVE_TO_TRASH"),
                        StringExtensions.GetLocalizedString("REMOVE_VAULT"),
                        StringExtensions.GetLocalizedString("MOVE_TO_TRASH"),
                        false);
                    await dialog.ShowAsync();
                    bool dialogResult = dialog.ResultObject?.Result == true;

                    try
                    {
                        if (dialogResult == true)
                        {
                            IsRequesting = true;
                            requestUIService.StartRequestUIUpdate();

                            // Soft delete cache
                            var dashboard = DashBoardService.GetDashBoard();
                            dashboard.RemoveVault(Vault.RpcVault);

                            // actual leave
                            var userRemovedFromVault = await vaultsService.LeaveVault(Vault);
                            if (userRemovedFromVault == false)
                            {
                                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                                IsRequesting = false;
                                return;
                            }

                            messenger.SendEx(AppMessages.VaultLeaved, Vault.VaultUUID);
                            messenger.SendEx(AppMessages.UpdateCounters);
                            await requestUIService.EndRequestUIUpdate();

                            IsRequesting = false;
                        }
                    }
                    catch (Exception)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                        IsRequesting = false;
                        return;
                    }
                });
            }
        }

        public RelayCommand SyncCommand
        {
            get
            {
                // Shows Updating while the vault syncs. The result is Good only when IsSynced is
                // exactly true, so false or null give Bad, and so does any thrown exception.
                return new RelayCommand(async () =>
                {
                    try
                    {
                        IsRequesting = true;
                        Vault.SelfInternalItem.SyncStatus = SyncStatus.Updating;
                        await syncService.SyncVault(Vault.RpcVault, false);
                        Vault.SelfInternalItem.SyncStatus = Vault.RpcVault.IsSynced == true ? SyncStatus.Good : SyncStatus.Bad;
                        Vault.SelfInternalItem.UpdateForceFrameContent();
                        return;
                    }
                    catch (Exception)
                    {
                        Vault.SelfInternalItem.SyncStatus = SyncStatus.Bad;
                        return;
                    }
                    finally
                    {
                        IsRequesting = false;
                    }
                });
            }
        }

        /// <summary>
        /// Renames the vault and returns whether the name is now in place. It returns true without
        /// work when a request is already running or the name is unchanged. Example: blank input
        /// becomes the localized VAULT name and is then compared with VaultName.
        /// </summary>
        public async Task<bool> ChangeVaultName(string newName)
        {
            bool responc = false;

            try
            {
                if (IsRequesting)
                {
                    return true;
                }

                IsRequesting = true;
                requestUIService.StartRequestUIUpdate();

                if (string.IsNullOrWhiteSpace(newName))
                {
                    newName = StringExtensions.GetLocalizedString("VAULT");
                }

                if (newName == VaultName)
                {
                    await requestUIService.EndRequestUIUpdate();
                    IsRequesting = false;

                    return true;
                }

                // On a true result the local name, title, update time and VaultEdited message are
                // refreshed before the sync cache. A false result shows the RPC error and is
                // returned as-is.
                var res = await vaultsService.ChangeVaultName(Vault, newName);
                if (res == true)
                {
                    responc = res;
                    VaultName = newName;
                    Title = newName;
                    VaultItem.UpdatedDate = Vault.RpcVault.UpdatedDateTime;
                    messenger.SendEx(AppMessages.VaultEdited, Vault.VaultUUID);

                    await requestUIService.EndRequestUIUpdate();
                    IsRequesting = false;

                    try
                    {
                        // Update cache
                        var curVault = syncService.syncedTypes.Keys.FirstOrDefault(i => i.VaultUUID == Vault.VaultUUID);
                        curVault.Name = Title;
                    }
                    catch (Exception)
                    {
                    }

                    return res;
                }

                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                IsRequesting = false;
                return res;
            }
            catch (Exception e)
            {
                Logger.Trace($"ChangeVaultName newName\n" + LoggingSettings.GetLogFor(e.Message));
                IsRequesting = false;
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                // Stays false unless the server had already accepted the rename before the
                // exception, in which case true is returned.
                return responc;
            }
        }

        private void InviteItem_AfterVailidation()
        {
            UpdateIsInviteEnabled();
        }

        /// <summary>
        /// For additions, only the first item in NewItems gets the validation handler; every change
        /// then recomputes IsInviteEnabled.
        /// </summary>
        private void Invites_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                (e.NewItems[0] as InviteItem).AfterVailidation += InviteItem_AfterVailidation;
            }

            UpdateIsInviteEnabled();
        }

        /// <summary>
        /// With nothing queued, the input field alone decides. Otherwise every queued invite must
        /// be valid. Example: one valid and one invalid invite gives false.
        /// </summary>
        private void UpdateIsInviteEnabled()
        {
            if (!Invites.Any())
            {
                IsInviteEnabled = curInviteInput.IsValid;
                return;
            }

            foreach (var invite in Invites)
            {
                if (!invite.IsValid)
                {
                    IsInviteEnabled = false;
                    return;
                }
            }

            IsInviteEnabled = true;
        }

        /// <summary>
        /// Connects the user to the vault with their invite ID and access type. It reports failure
        /// as false instead of throwing, and on success marks the user InviteSent.
        /// </summary>
        public async Task<bool> ShareInternal(User user)
        {
            try
            {
                await vaultsService.ConnectSharedVault(user.UserInviteID, user.AccessType, Vault);
                user.InviteStatusId = InviteStatus.InviteSent;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Counterpart to the constructor. It detaches the vault name handler, calls Clear on each
        /// user before emptying both lists, empties Invites and unregisters every messenger
        /// subscription of this instance.
        /// </summary>
        public void Clear()
        {
            if (vault != null)
            {
                vault.NameChanged -= onVaultNameChangedHandler;
            }

            if (Users != null)
            {
                foreach (var cur in Users)
                {
                    cur.Clear();
                }

                Users.Clear();
            }

            if (PendingActions != null)
            {
                foreach (var user in PendingActions)
                {
                    user.Clear();
                }

                PendingActions.Clear();
            }

            Invites?.Clear();
            messenger.Unregister(this);
        }

        private void AccountStatusChanged()
        {
            // Resolves AccountService again on each notification and applies the same FreeUser
            // test as the constructor.
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();
            HasUserSubscription = accountService.CurrentUserSubscriptionType != SubscriptionType.FreeUser;
        }

        // Logic

        private void SSEUpdate(RpcVault updatedVault)
        {
            // Updates for other vaults share this message and are ignored.
            if (updatedVault.VaultUUID == Vault.VaultUUID)
            {
                // The access type is only refreshed while the update still lists the current user
                // among the partners.
                var currentPartner = updatedVault.Partners.FirstOrDefault(i => i.Username == CurrentUser.Email);
                if (currentPartner != null)
                {
                    this.CurrentUser.AccessType = PermissionMaskHelper.GetAccessTypeFromMask((ulong)currentPartner.PermissionMask);
                    Vault.AccessType = this.CurrentUser.AccessType;
                }

                // Users is replaced with a new collection built from the update's partners, minus
                // the owner. Entries that are not partners, such as invites, are dropped, and
                // PendingActions is left alone.
                var lst = new List<User>();
                foreach (var cur in updatedVault.Partners)
                {
                    if (Vault.Owner != cur.Username)
                    {
                        lst.Add(new User(cur));
                    }
                }

                this.Users = new ObservableCollection<User>(lst);

                // Stores the new partner list on the vault, so ReinitVaultMembers and later
                // comparisons see the pushed state, then tells listeners with SSEFastInviteUpdate.
                Vault.RpcVault.Partners = updatedVault.Partners;
                messenger.SendEx(AppMessages.SSEFastInviteUpdate);
            }
        }

        /// <summary>
        /// Defaults to true and is set to false only for the vault owner; the owner-only commands
        /// check it.
        /// </summary>
        private bool isLeaveEnabled = true;
        private User currentUser;
        private ObservableCollection<InviteItem> invites;
        private InviteItem curInviteInput;
        private bool isInviteEnabled;
        private ObservableCollection<User> pendingActions;
        private ObservableCollection<User> users;
        private List<AccessTypeComboItem> accessTypeComboItems;
        private bool isRequesting;
        private string vaultOwner;
        private bool isPendingListVisible;
        private bool isGuest;
        private bool isUsersListVisible;
        private bool isGuestTextShow;
        private bool isPaidGuest;
        private bool hasUserSubscription;
        /// <summary>
        /// Set by a failed role change just before it writes PrevAccessType back into AccessType,
        /// and cleared again by the next run of UserAccessTypeChangedCommand.
        /// </summary>
        private bool isAccessTypeRetrieving = false;
    }
}
