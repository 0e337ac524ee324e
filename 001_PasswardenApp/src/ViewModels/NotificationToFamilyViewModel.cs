/*
 * Shows an invite notification and lets the user accept or decline it. The constructor takes its
 * services and the current notification item from the SimpleIoc container, and copies the
 * notification text into TextDescription. Each command reads the invite payload from that item and
 * sends accept or decline over RPC. It then pauses, updates the account status, clears the open
 * dialog and passes control to the account service's waiting-for-master flow. IsWaitingRequest is
 * true while a command runs and is reset afterwards.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using static Passwarden.App.Models.Storage;
using RpcClient.Rpc.Extended;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Passwarden.App.ViewModels
{
    public class NotificationToFamilyViewModel : ViewModelBase
    {
        public string Data { get; set; }

        public string TextDescription { get; set; }


        /// <summary>
        /// Read once in the constructor from DialogsManager, so both commands act on the
        /// notification that was current when this view model was built, not on any later one.
        /// </summary>
        private InternalNavigationNotificationSSEItem notificationSSEItem;
        private ShellViewModel shellViewModel;
        private IShellNavigationService shellNavigationService;
        private DialogsManager dialogsManager;
        private AccountService accountService;
        private IRpcServiceExtended rpcService;


        /// <summary>
        /// Typed as object, but the shown code only assigns booleans: true while an accept or
        /// decline request is running, false otherwise.
        /// </summary>
        private object isWaitingRequest;
        public object IsWaitingRequest
        {
            get => isWaitingRequest;
            set => Set(ref isWaitingRequest, value);
        }


        /// <summary>
        /// Any exception thrown here stops the remaining assignments and is discarded, so the
        /// fields after the failing line keep their defaults.
        /// </summary>
        public NotificationToFamilyViewModel()
        {
            try
            {
                dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();
                notificationSSEItem = SimpleIoc.Default.GetInstance<DialogsManager>().notificationSSEItem;
                shellViewModel = SimpleIoc.Default.GetInstance<ShellViewModel>();
                accountService = SimpleIoc.Default.GetInstance<AccountService>();
                rpcService = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
                shellNavigationService = SimpleIoc.Default.GetInstance<IShellNavigationService>();

                TextDescription = notificationSSEItem.NotificationText;
                IsWaitingRequest = false;
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Every read of this property builds a new RelayCommand. The steps run in order: RPC
        /// accept, a one-second pause, status update, dialog cleared, then MasterFinished.
        /// </summary>
        public RelayCommand AcceptInvite
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        IsWaitingRequest = true;
                        var messenger = SimpleIoc.Default.GetInstance<IMessenger>();

                        // The payload is read as TeamSlaveNewInviteEvent, and its Invite_uuid
                        // tells the server which invite to accept.
                        var data = notificationSSEItem.GetNotificationData<TeamSlaveNewInviteEvent>();

                        await rpcService.AcceptInviteBySlave(data.Invite_uuid, default(CancellationToken));
                        await Task.Delay(1000);

                        // Runs only after the RPC call and the delay have finished, and passes 3
                        // as the status argument.
                        await accountService.UpdateAccountStatusAsync(default(CancellationToken), 3);
                        dialogsManager.CurrentOpenedDialog = DialogType.None;

                        // The flag is set before MasterFinished is awaited, so that call already
                        // sees it as true.
                        accountService.IsWaitingForMaster = true;
                        await accountService.MasterFinished();
                    }
                    catch (Exception e)
                    {
                    }
                    finally
                    {
                        // This runs even when the RPC call or a later step throws, so the busy
                        // state is always cleared.
                        IsWaitingRequest = false;
                    }
                });
            }
        }

        /// <summary>
        /// Same as AcceptInvite except that it calls DeclineInviteBySlave and waits 750 ms instead
        /// of 1000 ms. The status update, dialog clearing and MasterFinished steps are the same.
        /// </summary>
        public RelayCommand DeclineInvite
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        IsWaitingRequest = true;
                        var data = notificationSSEItem.GetNotificationData<TeamSlaveNewInviteEvent>();
                        await rpcService.DeclineInviteBySlave(data.Invite_uuid, default(CancellationToken));
                        await Task.Delay(750);

                        await accountService.UpdateAccountStatusAsync(default(CancellationToken), 3);
                        dialogsManager.CurrentOpenedDialog = DialogType.None;

                        accountService.IsWaitingForMaster = true;
                        await accountService.MasterFinished();
                    }
                    catch (Exception e)
                    {
                    }
                    finally
                    {
                        IsWaitingRequest = false;
                    }
                });
            }
        }
    }
}
