/*
 * View model for a dialog that sends vault invites to a list of emails and then closes. The
 * constructor resolves services from SimpleIoc and marks the fast-add-user dialog as the open one.
 * AddUserCommand reads the emails from the inviting control, sends them in one call for the dialog
 * manager's vault and walks the per-email results. Successful invites are dropped from the list,
 * and some are connected to a shared vault. Failures are reported through the request UI service.
 * Both commands clear the open-dialog marker and close the dialog with a true result.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using RpcClient.Rpc;
using GalaSoft.MvvmLight.Ioc;

namespace Passwarden.App.ViewModels 
{
    internal class FastAddUserViewModel : ViewModelBase
    {
        private IRequestUIService requestUIService;
        private AccountService accountService;
        private IMessenger messenger;
        private DialogsManager dialogsManager;

        /// <summary>
        /// Dialog window owned by the caller; both commands set its result and close it.
        /// </summary>
        private DialogBase dialog;

        private bool _isRequesting;
        public bool IsRequesting
        {
            get { return _isRequesting; }
            set
            {
                // Set raises PropertyChanged only when the value differs, so the bound properties
                // below notify the view without extra code.
                Set(ref _isRequesting, value);
            }
        }
        private string _dialogTitle;
        public string DialogTitle
        {
            get { return _dialogTitle; }
            set
            {
                Set(ref _dialogTitle, value);
            }
        }
        private string _dialogDescription;
        public string DialogDescription
        {
            get { return _dialogDescription; }
            set
            {
                Set(ref _dialogDescription, value);
            }
        }

        private bool _isGuest;
        public bool IsGuest
        {
            get { return _isGuest; }
            set
            {
                Set(ref _isGuest, value);
            }
        }

        private string _invitingUserEmail;
        public string InvitingUserEmail
        {
            get { return _invitingUserEmail; }
            set
            {
                Set(ref _invitingUserEmail, value);
            }
        }

        /// <summary>
        /// Must be assigned before AddUserCommand runs, because the command reads its ItemsSource.
        /// If it is null, the general catch handles the exception and the dialog still closes.
        /// </summary>
        private FastInvitingUserControl _invitingUserControl;
        public FastInvitingUserControl InvitingUserControl
        {
            get { return _invitingUserControl; }
            set
            {
                Set(ref _invitingUserControl, value);
            }
        }

        private ObservableCollection<InviteItem> _invites;
        public ObservableCollection<InviteItem> Invites
        {
            get { return _invites; }
            set
            {
                Set(ref _invites, value);
            }
        }

        private InviteItem _curInviteInput;
        public InviteItem CurInviteInput
        {
            get { return _curInviteInput; }
            set
            {
                Set(ref _curInviteInput, value);
            }
        }


        private bool _isInviteEnabled = false;
        public bool IsInviteEnabled
        {
            get { return _isInviteEnabled; }
            set
            {
                Set(ref _isInviteEnabled, value);
            }
        }

        public FastAddUserViewModel(DialogBase dialog) 
        {
            this.dialog = dialog;

            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            accountService = SimpleIoc.Default.GetInstance<AccountService>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();

            Invites = new ObservableCollection<InviteItem>();

            // The matching reset to DialogType.None happens in both commands just before the
            // dialog closes.
            SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.FastAddUser;
        }       

        public RelayCommand AddUserCommand
        {
            get
            {
                // Each access to the property builds a new command. The async lambda runs as a
                // fire-and-forget action, so only exceptions caught inside it are handled.
                return new RelayCommand(async () =>
                {
                    var dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();
                    var vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();

                    try
                    {                        
                        (string email, AccessType access)[] sendInvites = new (string email, AccessType access)[Invites.Count];

                        // The control's items replace Invites from here on. Successful results are
                        // removed from this same collection.
                        Invites = InvitingUserControl.ItemsSource;

                        for (int i = 0; i < Invites.Count; i++)
                        {
                            // Every email is sent with viewer access, whatever access the item
                            // itself may hold.
                            sendInvites[i] = (Invites[i].Email, AccessType.VIEWER);
                        }

                        var data = await vaultsService.SendInvitesToUsersFromVault(sendInvites, dialogsManager.VaultItem.Vault);

                        // Maps invitee email to error code across all results of this call.
                        // Dictionary.Add throws on a repeated email, and the general catch below
                        // turns that into an error message.
                        Dictionary<string, int> errors = new Dictionary<string, int>();

                        foreach (var item in data)
                        {
                            if (item.Success)
                            {
                                // Matches by email. First throws if no item has that email, which
                                // also ends in the general catch.
                                Invites.Remove(Invites.First(i => i.Email == item.InviteeEmail));
                                // Only results whose status id is 2 get the extra shared-vault
                                // connection step.
                                if (item.InviteStatusId == 2)
                                {
                                    var user = new User
                                    {
                                        Email = item.InviteeEmail,
                                        AccessType = PermissionMaskHelper.GetAccessTypeFromMask(item.PermissionMask),
                                        UserInviteID = item.ID,
                                        InviteStatusId = InviteStatus.Pending,
                                    };

                                    try
                                    {
                                        // The vault passed here comes from the navigation view
                                        // model's selected vault, not from the dialog manager's
                                        // vault used for sending. A failure is swallowed and
                                        // leaves the status at Pending.
                                        await vaultsService.ConnectSharedVault(user.UserInviteID, user.AccessType, SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>().VaultsItem.SelectedVault.Vault);

                                        user.InviteStatusId = InviteStatus.InviteSent;
                                    }
                                    catch (Exception)
                                    {
                                    }
                                }
                            }

                            if (!item.Success)
                            {
                                if (item.Errors != null)
                                {
                                    foreach (var i in item.Errors)
                                    {
                                        if (i.Code == 1022)
                                        {
                                            errors.Add(item.InviteeEmail, 1022);
                                        }
                                    }
                                }

                                // The errors map keeps growing across results, so each later
                                // failing result shows a message that lists every email collected
                                // so far. For example, if a@x then b@x both fail with 1022, the
                                // first message names " a@x" and the second names " a@x, b@x".
                                if ((errors.Count > 0) && errors.ContainsValue(1022))
                                {
                                    List<String> list = new List<String>();

                                    foreach (KeyValuePair<String, int> entry in errors)
                                    {
                                        if (entry.Value == 1022)
                                        {
                                            list.Add(entry.Key);
                                        }
                                    }

                                    // Only the first email gets a leading space and the rest get
                                    // ", ", so ["a@x","b@x"] becomes " a@x, b@x" after the prefix
                                    // text.
                                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.InvalidInviteThisUsers + string.Concat(list.Select(i => i == list.First() ? " " + i : ", " + i)), -1);

                                }
                            }

                            // Same collection and reporting as the block above, for error code
                            // 1023. It uses the same message prefix.
                            if (!item.Success)
                            {

                                if (item.Errors != null)
                                {
                                    foreach (var i in item.Errors)
                                    {
                                        if (i.Code == 1023)
                                        {
                                            errors.Add(item.InviteeEmail, 1023);
                                        }
                                    }
                                }

                                if ((errors.Count > 0) && errors.ContainsValue(1023))
                                {
                                    List<String> list = new List<String>();

                                    foreach (KeyValuePair<String, int> entry in errors)
                                    {
                                        if (entry.Value == 1023)
                                        {
                                            list.Add(entry.Key);
                                        }
                                    }

                                    await requestUIService.EndRequestUIUpdate(RequestUIHelper.InvalidInviteThisUsers + string.Concat(list.Select(i => i == list.First() ? " " + i : ", " + i)), -1);
                                }
                            }
                        }
                    }
                    catch (ResponseException exception)
                    {
                        // A ResponseException from any awaited call in the try block gets the
                        // invite-specific message instead of the generic ones below.
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteError, -1);
                    }
                    catch (Exception ex)
                    {
                        // The RPC message is shown only when the vault reports IsSynced as false.
                        // If Vault or RpcVault is null, the comparison is false and the base error
                        // is shown.
                        if (dialogsManager.VaultItem.Vault?.RpcVault?.IsSynced == false)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError, -1);
                        }
                        else
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError, -1);
                        }
                    }

                    // Runs after success and after either catch, so the dialog always closes with
                    // a true result, even when invites failed.
                    SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;

                    dialog.DialogResult = true;
                    dialog.Close();

                },false);
            }
        }

        public RelayCommand CancelCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        // The marker is cleared before closing, in the same order as in
                        // AddUserCommand. Any exception here is swallowed, so cancel never
                        // surfaces an error.
                        SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;

                        dialog.DialogResult = true;
                        dialog.Close();
                    }
                    catch (Exception ex)
                    {

                    }
                }, false);
            }
        }
    }
}
