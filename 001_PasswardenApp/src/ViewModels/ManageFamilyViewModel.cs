/*
 * Drives the screen where a team owner invites, re-invites and removes members and a member or
 * guest can leave, by mirroring server team data into observable lists that the UI binds to. The
 * constructor takes the member, pending and recommended lists by reference from the navigation
 * item, ties visibility flags to their changes, subscribes to logout, leave and edit messages, and
 * starts a sync. Sync and edits funnel through EditFamilyMembers into ReinitAll, which asks the
 * service for the team admin and summary and rebuilds the lists according to whether the current
 * account owns the team. Each operation is debounced with its own counter so that only the last
 * call of a burst does the work. Clear empties the shared lists and unregisters from the
 * messenger, and runs on logout, on a leave message and after a successful leave.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using RpcClient.Rpc;
using RpcClientExtended.DataObjects;
using RpcClientExtended.Stores;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;

namespace Passwarden.App.ViewModels
{

    #region ManageFamilyTeam

    public class ManageFamilyViewModel : ViewModelBase
    {
        #region TaskDebounce
        //Logger
        private ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<ManageFamilyViewModel>();
        //Operations
        public bool IsSynking;
        /// <summary>
        /// Debounce counters: each guarded method increments its counter, waits, then decrements,
        /// and only the call that brings it back to zero continues. Example with SyncFamily: calls
        /// at 0 ms and 50 ms raise synkDebounce to 2; the first wakes at 150 ms, drops it to 1 and
        /// returns; the second wakes at 200 ms, drops it to 0 and runs. InviteDebounce is shared by
        /// both invite commands, so either can supersede the other.
        /// </summary>
        int synkDebounce = 0;
        int EditDebounce = 0;
        int InitDebounce = 0;
        int InviteDebounce = 0;
        int ResendDebounce = 0;
        int RemoveDebounce = 0;
        int ReinitRecomendedDebounce = 0;
        int ReinitPendingActionsDebounce = 0;
        int ReinitUsersDebounce = 0;
        #endregion
        #region INIT
        public IMessenger messenger;
        /// <summary>
        /// Static, so each construction replaces the instance used by every instance of this view
        /// model; it is fetched from the IoC container rather than passed in.
        /// </summary>
        private static IRequestUIService requestUIService;
        public IManageFamilyService manageFamilyService;

        public ManageFamilyViewModel(InternalNavigationFamilyItem familyItem, FamilyUser familyuser, FamilyModel manageFamily, IManageFamilyService manageFamilyService, IMessenger messenger)
        {
            FamilyItem = familyItem;
            Family = manageFamily;

            this.messenger = messenger;
            this.manageFamilyService = manageFamilyService;
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();

            // Initiate Lists
            RecomendedUsers = FamilyItem.ManageFamily.RecomendedUsers;
            // These lists, and Users below, are the same collection objects held by
            // FamilyItem.ManageFamily, so every Clear and Add in this class also changes that
            // model.
            PendingActions = FamilyItem.ManageFamily.PendingActions;

            // The handlers keep the visibility flags in step with later changes; the two
            // assignments after them set the flags for the current contents, since
            // CollectionChanged fires only on a change.
            PendingActions.CollectionChanged += (s, e) => { IsPendingListVisible = PendingActions.Count > 0; };
            RecomendedUsers.CollectionChanged += (s, e) => { IsRecomendedListVisible = RecomendedUsers.Count > 0; };
            IsPendingListVisible = PendingActions.Count > 0;
            IsRecomendedListVisible = RecomendedUsers.Count > 0;

            //Initiate Family Owner
            FamilyOwner = FamilyItem.ManageFamily.Owner;

            //Initiat Guest User
            var ass = SimpleIoc.Default.GetInstance<AccountService>();
            // FamilyOwner is set three times: from the navigation item above, then here from the
            // guest branch or the family model, and later by ReinitAll from the service. Leave
            // stays enabled (its field starts true) except for guests whose account is not paid,
            // until ReinitAll sets it from team ownership.
            if (Storage.Account.IsGuestAccount)
            {
                FamilyOwner = "Guest Account";
                IsPaidGuest = ass.AccountStatus.IsPaidUser;
                if (!IsPaidGuest)
                {
                    IsGuestTextShow = true;
                    IsLeaveEnabled = false;
                }
                IsGuest = true;
            }
            else
            {
                FamilyOwner = Family.Owner;
                IsGuest = false;
                IsPaidGuest = false;
            }

            Users = FamilyItem.ManageFamily.Users;

            //Initiate Input List
            CurInviteInput = new InviteItem();
            // CurInviteInput decides IsInviteEnabled only while Invites is empty; items added to
            // Invites are hooked by Invites_CollectionChanged instead.
            CurInviteInput.AfterVailidation += InviteItem_AfterVailidation;
            Invites = new ObservableCollection<InviteItem>();
            Invites.CollectionChanged += Invites_CollectionChanged;
            foreach (var invite in Invites)
            {
                invite.AfterVailidation += InviteItem_AfterVailidation;
            }

            // Starts Good; SyncFamily moves it to Updating, and ReinitAll or a failed reload later
            // moves it to Good or Bad.
            Family.SyncStatus = SyncStatus.Good;

            //Default Manage Family Items
            messenger.Subscribe(AppMessages.Logout, this, OnLogoutMessage);
            messenger.Subscribe(AppMessages.FamilyLeaved, this, OnFamilyLeavedMessage);
            messenger.Subscribe(AppMessages.FamilyEdited, this, EditFamilyMembers);
            // Not awaited: SyncFamily is async void, so the constructor returns before the first
            // reload starts.
            SyncFamily();
        }
        #endregion
        #region Constructor Elements
        public InternalNavigationFamilyItem FamilyItem { get; private set; }
        public FamilyModel Family { get => family; set { family = value; } }
        public FamilyUser CurrentUser { get => currentUser; set => Set(ref currentUser, value); }
        public ObservableCollection<FamilyUser> RecomendedUsers { get => recomendedUsers; set => Set(ref recomendedUsers, value); }
        public ObservableCollection<InviteItem> Invites { get => invites; set => Set(ref invites, value); }
        public InviteItem CurInviteInput { get => curInviteInput; set => Set(ref curInviteInput, value); }
        public bool IsInviteEnabled { get => isInviteEnabled; set => Set(ref isInviteEnabled, value); }
        public ObservableCollection<FamilyUser> PendingActions { get => pendingActions; set => Set(ref pendingActions, value); }
        public ObservableCollection<FamilyUser> Users { get => users; set => Set(ref users, value); }
        public bool IsLeaveEnabled { get => isLeaveEnabled; set => Set(ref isLeaveEnabled, value); }
        public bool IsRequesting { get => isRequesting; set => Set(ref isRequesting, value); }
        public string FamilyOwner { get => familyOwner; set => Set(ref familyOwner, value); }
        public bool IsRecomendedListVisible { get => isRecomendedListVisible; set => Set(ref isRecomendedListVisible, value); }
        public bool IsPendingListVisible { get => isPendingListVisible; set => Set(ref isPendingListVisible, value); }
        public bool IsSendingInvite { get => issendingInvite; set => Set(ref issendingInvite, value); }
        public bool IsReSendingInvite { get => isresendingInvite; set => Set(ref isresendingInvite, value); }
        public int ResendInvitesCount { get => resendInvitesCount; set => Set(ref resendInvitesCount, value); }
        public int InvitesCount { get => invitesCount; set => Set(ref invitesCount, value); }
        public bool IsGuest { get => isGuest; set => Set(ref isGuest, value); }
        public bool IsGuestTextShow { get => isGuestTextShow; set => Set(ref isGuestTextShow, value); }
        public bool IsPaidGuest { get => isPaidGuest; set => Set(ref isPaidGuest, value); }
        #endregion
        #region Main Commands
        /// <summary>
        /// Each read of a command property builds a new RelayCommand; the lambda is marked async
        /// but awaits nothing, since SyncFamily returns void.
        /// </summary>
        public RelayCommand SyncCommand => new RelayCommand(async () =>
        {
            SyncFamily();
        });
        /// <summary>
        /// Reloads all lists after a 150 ms debounce and reports progress through Family.SyncStatus
        /// and IsSynking.
        /// </summary>
        public async void SyncFamily()
        {
            synkDebounce++;
            await Task.Delay(150);
            if (--synkDebounce != 0) { return; }
            IsSynking = true;
            Family.SyncStatus = SyncStatus.Updating;
            // EditFamilyMembers is async void and not awaited, so it returns at its own delay;
            // IsSynking is cleared at once and the status test below still sees Updating and sets
            // Good. The real outcome of the reload is written later by ReinitAll, which sets Good
            // or Bad itself. Total wait before the service is called is 150 + 340 + 200 = 690 ms
            // after the last trigger.
            EditFamilyMembers();
            IsSynking = false;
            if (Family.SyncStatus == SyncStatus.Updating)
            {
                Family.SyncStatus = SyncStatus.Good;
            }
            else
            {
                Family.SyncStatus = SyncStatus.Bad;
            }
        }
        #endregion
        #region Invite Commands
        /// <summary>
        /// Sends every valid entry in Invites after a 200 ms debounce, unless an email is already a
        /// member or pending, equals the admin name, or the team is full. IsSendingInvite is raised
        /// before the debounce and reset in finally, which also runs on each early return.
        /// </summary>
        public RelayCommand InviteCommand => new RelayCommand(async () =>
        {
            try
            {
                IsSendingInvite = true;
                InviteDebounce++;
                await Task.Delay(200);
                if (--InviteDebounce != 0) { return; }

                var notAvailableUser = false;
                // Both are lazy queries over Invites, evaluated again on each enumeration until
                // ToArray below fixes the list sent to the service.
                var users = Invites.Where(i => i.IsValid);
                IEnumerable<string> emailsData = users.Select(i => i.Email);

                // Check already has team
                foreach (FamilyUser user in PendingActions)
                {
                    // Each match shows the message, so two duplicate emails show it twice; the
                    // loops over PendingActions and Users only set the flag and do not stop early.
                    if (emailsData.Contains(user.Email))
                    {
                        await requestUIService.EndRequestUIUpdate(StringExtensions.GetLocalizedString("TEAMS_USER_ALREADY_IN_TEAM"));
                        notAvailableUser = true; ;
                    }
                }
                foreach (FamilyUser user in Users)
                {
                    if (emailsData.Contains(user.Email))
                    {
                        await requestUIService.EndRequestUIUpdate(StringExtensions.GetLocalizedString("TEAMS_USER_ALREADY_IN_TEAM"));
                        notAvailableUser = true; ;
                    }
                }
                // The admin check runs only when no duplicate was found; the else branch just
                // keeps the flag false, and the break stops at the first email equal to the admin
                // name.
                if (!notAvailableUser)
                {
                    foreach (string emailData in emailsData)
                    {
                        if (emailData == familyOwner)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                            notAvailableUser = true;
                            break;
                        }
                        else
                        {
                            notAvailableUser = false;
                        }
                    }
                }
                // Capacity counts current members plus pending invites only: with 4 members and 2
                // pending, 6 >= 6 rejects the invite, while 3 members and 2 pending pass
                // regardless of how many emails are being sent.
                if (!notAvailableUser)
                {
                    //Here No Duplicate Users Found
                    if ((PendingActions.Count + Users.Count) >= 6)
                    {
                        await requestUIService.EndRequestUIUpdate(StringExtensions.GetLocalizedString("INVITES_COUNT_EXCEEDS_MAXIMUM_TEAM_CAPACITY"));
                        return;
                    }

                    // The result pairs each email with an optional status code: no code means the
                    // invite went out and the entry is removed from Invites; code 1035 collects
                    // the email for the message below; any other code leaves the entry in place
                    // with no message.
                    var result = await manageFamilyService.InviteNewMembers(emailsData.ToArray());

                    var uninvited_users = new List<string>();

                    foreach (var item in result)
                    {
                        // Remove successfully invited items
                        if (!item.Item2.HasValue)
                        {
                            // First throws InvalidOperationException if no Invites entry has the
                            // returned email, which the catch reports as GeneralRpcError.
                            Invites.Remove(Invites.First(i => i.Email == item.Item1));
                            continue;
                        }

                        if (item.Item2 == 1035)
                        {
                            uninvited_users.Add(item.Item1);
                        }
                    }

                    // Show users with inverse invite
                    if (uninvited_users.Count > 0)
                    {
                        // The first listed email gets a leading space and each later one a comma
                        // and space, so two emails a and b append " a, b" to the helper text.
                        await requestUIService.EndRequestUIUpdate(
                            RequestUIHelper.InvalidInviteThisUsers + string.Concat(uninvited_users.Select(i => i == uninvited_users.First() ? " " + i : ", " + i)));
                    }

                    // Update pending users after invite
                    ReinitPendingUsers();
                }
            }
            catch (Exception e)
            {
                // Service errors (ResponseException) and unknown failures show InviteError;
                // InvalidOperationException, such as from First above, shows GeneralRpcError.
                switch (e)
                {
                    case ResponseException rx:
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                        break;
                    case InvalidOperationException iop:
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        break;
                    default:
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                        break;
                }
            }
            finally
            {
                IsSendingInvite = false;
            }
        });
        /// <summary>
        /// Second debounce layer of 340 ms in front of ReinitAll, which adds its own 200 ms, so a
        /// FamilyEdited message reaches the service about 540 ms after the last one.
        /// </summary>
        public async void EditFamilyMembers()
        {
            EditDebounce++;
            await Task.Delay(340);
            if (--EditDebounce != 0) { return; }
            ReinitAll();
        }
        #endregion
        #region ReinitLists
        /// <summary>
        /// Rebuilds the lists from one GetTeamsSummary call. Team owners get pending invites,
        /// recommended users and members; everyone else gets only members, and their pending and
        /// recommended lists stay as they were. A null section in the summary leaves that list
        /// untouched rather than clearing it. Any exception marks the family Bad.
        /// </summary>
        public async void ReinitAll()
        {
            try
            {
                InitDebounce++;
                await Task.Delay(200);
                if (--InitDebounce != 0) { return; }
                // CurrentUser is created on first use so AccessType can be set on it.
                if (CurrentUser == null)
                {
                    CurrentUser = new FamilyUser();
                }
                // Must run before the member loops, which compare each username with FamilyOwner
                // to mark the admin.
                FamilyOwner = await manageFamilyService.GetTeamAdmin();
                CurrentUser.AccessType = manageFamilyService.IsTeamOwner ? AccessType.ADMIN : AccessType.VIEWER;
                // Owners cannot leave; this overrides the value set for guests in the constructor.
                IsLeaveEnabled = !manageFamilyService.IsTeamOwner;
                if (!manageFamilyService.IsTeamOwner)
                {
                    var result = await manageFamilyService.GetTeamsSummary();
                    if (result.Members != null)
                    {
                        Users.Clear();
                        foreach (ListAllMembers member in result.Members)
                        {
                            // The member whose username equals the admin name becomes ADMIN with
                            // IsMaster set; all others become VIEWER. Every member is marked
                            // Confirmed.
                            if (member.Username == FamilyOwner)
                            {
                                Users.Add(new FamilyUser
                                {
                                    Email = member.Username,
                                    UserInviteID = member.UserId,
                                    InviteStatusId = InviteStatus.Confirmed,
                                    AccessType = AccessType.ADMIN,
                                    IsMaster = true
                                });
                            }
                            else
                            {
                                Users.Add(new FamilyUser
                                {
                                    Email = member.Username,
                                    UserInviteID = member.UserId,
                                    InviteStatusId = InviteStatus.Confirmed,
                                    AccessType = AccessType.VIEWER,
                                    IsMaster = false
                                });
                            }
                        }
                    }
                }
                else
                {
                    var result = await manageFamilyService.GetTeamsSummary();
                    if (result.Invites != null)
                    {
                        PendingActions.Clear();
                        foreach (ListAllInvites invite in result.Invites)
                        {
                            FamilyUser familyInvitation = new FamilyUser
                            {
                                Email = invite.SlaveUsername,
                                InviteUUID = invite.InviteUUID
                            };
                            PendingActions.Add(familyInvitation);
                        }
                    }

                    if (result.RecomendedUsers != null)
                    {
                        RecomendedUsers.Clear();
                        foreach (ListrecomendedUsers recomendedUser in result.RecomendedUsers)
                        {
                            // Recommended users are skipped if already listed, a member or
                            // pending. The Users test here sees the previous member list, since
                            // members are rebuilt after this block, while PendingActions already
                            // holds the new invites.
                            if (!RecomendedUsers.Any(i => i.Email == recomendedUser.Username)
                                && !Users.Any(i => i.Email == recomendedUser.Username)
                                && !PendingActions.Any(i => i.Email == recomendedUser.Username))
                            {
                                RecomendedUsers.Add(new FamilyUser
                                {
                                    Email = recomendedUser.Username
                                });
                            }
                        }
                    }

                    if (result.Members != null)
                    {
                        Users.Clear();
                        foreach (ListAllMembers member in result.Members)
                        {
                            if (member.Username == FamilyOwner)
                            {
                                Users.Add(new FamilyUser
                                {
                                    Email = member.Username,
                                    UserInviteID = member.UserId,
                                    InviteStatusId = InviteStatus.Confirmed,
                                    AccessType = AccessType.ADMIN,
                                    IsMaster = true
                                });
                            }
                            else
                            {
                                Users.Add(new FamilyUser
                                {
                                    Email = member.Username,
                                    UserInviteID = member.UserId,
                                    InviteStatusId = InviteStatus.Confirmed,
                                    AccessType = AccessType.VIEWER,
                                    IsMaster = false
                                });
                            }
                        }
                    }
                }
                Family.SyncStatus = SyncStatus.Good;
            }
            catch(Exception e)
            {
                Family.SyncStatus = SyncStatus.Bad;
            }
        }
        /// <summary>
        /// Adds new recommended users for owners without clearing the list, so entries already
        /// shown stay even if the server no longer returns them; non-owners return before any
        /// request.
        /// </summary>
        public async void ReinitRecomendedUsers()
        {
            try
            {
                ReinitRecomendedDebounce++;
                await Task.Delay(150);
                if (--ReinitRecomendedDebounce != 0) { return; }
                if (!manageFamilyService.IsTeamOwner) { return; }
                var result = await manageFamilyService.GetTeamsSummary();
                if (result.RecomendedUsers != null)
                {
                    foreach (ListrecomendedUsers recomendedUser in result.RecomendedUsers)
                    {
                        if (!RecomendedUsers.Any(i => i.Email == recomendedUser.Username) 
                            && !Users.Any(i => i.Email == recomendedUser.Username)
                            && !PendingActions.Any(i => i.Email == recomendedUser.Username))
                        {
                            RecomendedUsers.Add(new FamilyUser
                            {
                                Email = recomendedUser.Username
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Family.SyncStatus = SyncStatus.Bad;
            }
        }
        /// <summary>
        /// Replaces the pending list for owners, dropping any invite whose email is also in
        /// RecomendedUsers. InviteCommand, ResendCommand and DeleteUserCommand call it without
        /// await, so they continue before it finishes.
        /// </summary>
        public async void ReinitPendingUsers()
        {
            try
            {
                ReinitPendingActionsDebounce++;
                await Task.Delay(150);
                if (--ReinitPendingActionsDebounce != 0) { return; }
                if (!manageFamilyService.IsTeamOwner) { return; }
                var result = await manageFamilyService.GetTeamsSummary();
                if (result.Invites != null)
                {
                    PendingActions.Clear();
                    foreach (ListAllInvites pendingUser in result.Invites)
                    {
                        if (!RecomendedUsers.Any(i => i.Email == pendingUser.SlaveUsername))
                        {
                            PendingActions.Add(new FamilyUser
                            {
                                Email = pendingUser.SlaveUsername,
                                InviteUUID = pendingUser.InviteUUID
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Family.SyncStatus = SyncStatus.Bad;
            }
        }
        /// <summary>
        /// Replaces the member list for any role, using the FamilyOwner value already held; unlike
        /// ReinitAll it does not fetch the admin name first.
        /// </summary>
        public async void ReinitUsers()
        {
            try
            {
                ReinitUsersDebounce++;
                await Task.Delay(150);
                if (--ReinitUsersDebounce != 0) { return; }
                var result = await manageFamilyService.GetTeamsSummary();
                if (result.Members != null)
                {
                    Users.Clear();
                    foreach (ListAllMembers member in result.Members)
                    {
                        if (member.Username == FamilyOwner)
                        {
                            Users.Add(new FamilyUser
                            {
                                Email = member.Username,
                                UserInviteID = member.UserId,
                                InviteStatusId = InviteStatus.Confirmed,
                                AccessType = AccessType.ADMIN,
                                IsMaster = true
                            });
                        }
                        else
                        {
                            Users.Add(new FamilyUser
                            {
                                Email = member.Username,
                                UserInviteID = member.UserId,
                                InviteStatusId = InviteStatus.Confirmed,
                                AccessType = AccessType.VIEWER,
                                IsMaster = false
                            });
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Family.SyncStatus = SyncStatus.Bad;
            }
        }
        #endregion
        #region Actions Commands
        /// <summary>
        /// Invites one recommended user. It shares InviteDebounce with InviteCommand, so pressing
        /// both within the window lets only the later one run, and it waits 340 ms instead of 200
        /// ms.
        /// </summary>
        public RelayCommand<FamilyUser> InviteFromRecomendedCommand => new RelayCommand<FamilyUser>(async user =>
        {
            try
            {
                IsSendingInvite = true;
                InviteDebounce++;
                await Task.Delay(340);
                if (--InviteDebounce != 0) { return; }

                // Same capacity rule as InviteCommand: members plus pending at 6 or more stops
                // here.
                if ((PendingActions.Count + Users.Count) >= 6)
                {
                    await requestUIService.EndRequestUIUpdate(StringExtensions.GetLocalizedString("INVITES_COUNT_EXCEEDS_MAXIMUM_TEAM_CAPACITY"));
                    return;
                }

                // Wraps the one email in a single valid InviteItem and projects it back to a
                // one-element email sequence for the service.
                var emailaddress = new ObservableCollection<InviteItem> { new InviteItem { Email = user.Email, IsValid = true} }.Select(i => i.Email);

                var result = await manageFamilyService.InviteNewMembers(emailaddress.ToArray());

                foreach (var item in result)
                {
                    // Remove successfully invited items
                    if (!item.Item2.HasValue)
                    {
                        // On success the user leaves the recommended list; First throws if it is
                        // no longer there, which the catch reports as GeneralRpcError.
                        RecomendedUsers.Remove(RecomendedUsers.First(i => i.Email == item.Item1));
                        continue;
                    }

                    if (item.Item2 == 1035)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                    }
                }
                // Sent once the result loop completes without throwing, including after a 1035
                // code; this instance handles it through EditFamilyMembers and reloads all lists.
                messenger.SendEx(AppMessages.FamilyEdited);
            }
            catch(ResponseException rx)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                return;
            }
            catch (Exception e)
            {
                switch (e)
                {
                    case InvalidOperationException iop:
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        break;
                    default:
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                        break;
                }
            }
            finally
            {
                IsSendingInvite = false;
            }
        });
        /// <summary>
        /// Resends one pending invite by InviteUUID after a 140 ms debounce. Counts 0 to 4 pass the
        /// test, so five resends go to the service; each later press starts the user's resend timer
        /// and disables that user's resend instead. Nothing here resets the count, so the limit
        /// covers all pending users for the life of this instance.
        /// </summary>
        public RelayCommand<FamilyUser> ResendCommand => new RelayCommand<FamilyUser>(async user =>
        {
            try
            {
                IsReSendingInvite = true;
                ResendDebounce++;
                await Task.Delay(140);
                if (--ResendDebounce != 0) { return; }
                // Not awaited, so the pending list can be rebuilt while this resend runs, and the
                // user object passed in may then no longer be an item of PendingActions.
                ReinitPendingUsers();
                user.IsRequesting = true;
                if (ResendInvitesCount <= 4)
                {
                    // Increments the backing field, so no change notification for
                    // ResendInvitesCount is raised.
                    resendInvitesCount++;
                    await manageFamilyService.ResendSingleInvite(user.InviteUUID);
                }
                else
                {
                    user.StartResendTimer();
                    user.IsResendInviteEnabled = false;
                }
                return;
            }
            catch(Exception e)
            {
                // An InvalidOperationException shows GeneralRpcError and then a second message
                // from the test below: GeneralRpcError again when the family is Bad, otherwise
                // InviteError.
                if (e is InvalidOperationException)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                if(Family.SyncStatus == SyncStatus.Bad)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
                else
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError);
                }
            }
            finally
            {
                user.IsRequesting = false;
                if (user.IsResendInviteEnabled)
                {
                    IsReSendingInvite = false;
                }
                else
                {
                    IsReSendingInvite = false;
                }
            }
        });
        /// <summary>
        /// Asks for confirmation, then after a 340 ms debounce deletes the user as a pending invite
        /// by InviteUUID and as a member by UserInviteID, depending on which list contains it. On
        /// success the list is updated locally and reloaded, then the account status is refreshed
        /// and everything is rebuilt with ReinitAll.
        /// </summary>
        public RelayCommand<FamilyUser> DeleteUserCommand => new RelayCommand<FamilyUser>(async user =>
        {
            try
            {
                // show delete modal
                ModalDialog dialog = new ModalDialog(
                StringExtensions.GetLocalizedString("USER_DELETE_MODAL_TITLE"),
                "",
                StringExtensions.GetLocalizedString("DELETE"));
                await dialog.ShowAsync();

                // Check user confimration
                if (dialog.ResultObject?.Result != true)
                {
                    // A cancelled dialog or a null result ends here; the finally still runs and
                    // sets IsDeleting false.
                    return;
                }
                user.IsDeleting = true;
                RemoveDebounce++;
                await Task.Delay(340);
                if (--RemoveDebounce != 0) { return; }
                // Contains uses FamilyUser equality; a user found in both lists is deleted from
                // both.
                if (PendingActions.Contains(user))
                {
                    var isSComplete = await manageFamilyService.DeleteSingleInviteByMaster(user.InviteUUID);
                    if (isSComplete)
                    {
                        PendingActions.Remove(user);
                        ReinitPendingUsers();
                    }
                }
                if (Users.Contains(user))
                {
                    var isSComplete = await manageFamilyService.DeleteSingleMember(user.UserInviteID);
                    if (isSComplete)
                    {
                        Users.Remove(user);
                        ReinitUsers();
                    }
                }
                // Awaited so the account status is refreshed before ReinitAll is started;
                // ReinitAll itself is not awaited.
                await SimpleIoc.Default.GetInstance<AccountService>().UpdateAccountStatusAsync();
                ReinitAll();
            }
            catch (Exception e)
            {
                await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
            }
            finally
            {
                user.IsDeleting = false;
            }
        });
        /// <summary>
        /// Confirms, waits 340 ms, then asks the service to leave. Only a true result runs the
        /// follow-up: the identity store creates its user if needed, Clear empties the lists and
        /// unregisters this instance, the dialog closes and FamilyLeaved is sent. A false result
        /// shows nothing; exceptions show GeneralRpcError.
        /// </summary>
        public RelayCommand LeaveFamilyCommand => new RelayCommand(async () =>
        {
            ModalDialog dialog = new ModalDialog(
                StringExtensions.GetLocalizedString("LEAVE_TEAM_DIALOG_TITLE"),
                StringExtensions.GetLocalizedString("LEAVE_TEAM_DIALOG_MESSAGE"),
                StringExtensions.GetLocalizedString("LEAVE"));
            await dialog.ShowAsync();

            // check user confirmation
            if (dialog.ResultObject?.Result == true)
            {
                try
                {
                    await Task.Delay(340);
                    if (await manageFamilyService.LeaveFamily())
                    {
                        RpcIdentityStore familyStore = SimpleIoc.Default.GetInstance<RpcIdentityStore>();
                        await familyStore.CreateUserIfNotExist();
                        // Clear runs before the message is sent, so this instance is already
                        // unregistered when FamilyLeaved goes out.
                        Clear();
                        dialog.Hide();
                        messenger.SendEx(AppMessages.FamilyLeaved);
                    }
                }
                catch (Exception e)
                {
                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                }
            }
        });
        #endregion
        #region Clear
        /// <summary>
        /// Logout drops all list contents and this instance's messenger registration.
        /// </summary>
        public void OnLogoutMessage()
        {
            Clear();
        }
        /// <summary>
        /// Exceptions from Clear are swallowed here, so a failure partway leaves the later lists
        /// and the registration as they are.
        /// </summary>
        public void OnFamilyLeavedMessage()
        {
            try
            {
                Clear();
            }
            catch(Exception e)
            {

            }
        }
        #endregion
        #region Helpers   
        private void InviteItem_AfterVailidation()
        {
            UpdateIsInviteEnabled();
        }
        /// <summary>
        /// Hooks validation of the first item in NewItems and recomputes IsInviteEnabled on every
        /// change, including removals.
        /// </summary>
        private void Invites_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null)
            {
                (e.NewItems[0] as InviteItem).AfterVailidation += InviteItem_AfterVailidation;
            }
            UpdateIsInviteEnabled();
        }
        /// <summary>
        /// With no queued invites the button follows the single input box; otherwise it is enabled
        /// only if every queued entry is valid. Example: three entries with one invalid give false;
        /// an empty list with a valid CurInviteInput gives true.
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
        /// Calls Clear on each user before emptying its list; because the lists are shared with
        /// FamilyItem.ManageFamily, that model is emptied too. Unregister comes last, so the
        /// instance keeps receiving messages until the lists are cleared.
        /// </summary>
        public void Clear()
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
            if (RecomendedUsers != null)
            {
                foreach (var user in RecomendedUsers)
                {
                    user.Clear();
                }
                RecomendedUsers.Clear();
            }
            Invites?.Clear();
            messenger.Unregister(this);
        }
        #endregion
        #region Defiiners
        private FamilyModel family;
        private FamilyUser currentUser;
        private ObservableCollection<FamilyUser> recomendedUsers;
        private ObservableCollection<InviteItem> invites;
        private InviteItem curInviteInput;
        private bool isInviteEnabled;
        private ObservableCollection<FamilyUser> pendingActions;
        private ObservableCollection<FamilyUser> users;
        private bool isRequesting;
        private string familyOwner;
        private bool isRecomendedListVisible;
        private bool isPendingListVisible;
        private bool issendingInvite;
        private bool isresendingInvite;
        private int resendInvitesCount;
        private int invitesCount;
        private bool isGuest;
        private bool isGuestTextShow;
        private bool isPaidGuest;
        /// <summary>
        /// Starts true so members can leave until the constructor or ReinitAll decides otherwise.
        /// </summary>
        private bool isLeaveEnabled = true;
        #endregion
    }

    #endregion
}
