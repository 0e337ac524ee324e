/*
 * Backs one server-sent notification item. Its commands remove the notification, accept or decline
 * a family or vault invite, and open the vault an invite concerns. Each request-style command sets
 * IsRequesting and starts the request UI, calls the notification service, then ends the request UI
 * either plainly or with an error picked from the exception. IsRequesting is cleared in finally.
 * Services are resolved once in the static constructor and shared by all instances, and vault
 * commands look vaults up in the vaults service's Vaults list before handing the match to
 * ExternalNavigationViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using RpcClient.Rpc;
using System.Security.Cryptography;
using RpcClient.Rpc.DataObjects;
using System.Net.WebSockets;
using System.Threading;
using Passwarden.App.Helpers;
using Passwarden.App.Properties;
using Polly;
using Passwarden.App.Models;
using Passwarden.App.AppServices;


using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Flurl.Http;

namespace Passwarden.App.ViewModels
{
    public class NotificationSSEGridViewModel : ViewModelBase
    {
        public InternalNavigationNotificationSSEItem Notification { get; set; }
        private static IVaultsService vaultsService;
        private static INotificationService notificationService;
        private static IRequestUIService requestUIService;

        private bool isRequesting;
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }

        static NotificationSSEGridViewModel()
        {
            vaultsService       = SimpleIoc.Default.GetInstance<IVaultsService>();
            notificationService = SimpleIoc.Default.GetInstance<INotificationService>();
            requestUIService    = SimpleIoc.Default.GetInstance<IRequestUIService>();
        }

        public NotificationSSEGridViewModel(InternalNavigationNotificationSSEItem notificationItem)
        {
            Notification = notificationItem;
        }

        public RelayCommand RemoveCommand
        {
            // A new command is built on each read, so bindings that reread the property get a
            // fresh instance.
            get => new RelayCommand(
                async () =>
                {
                    try
                    {
                        IsRequesting = true;
                        requestUIService.StartRequestUIUpdate();

                        //do rpc request
                        var isSuccess = await notificationService.Remove(Notification);
                        // A false result is thrown so it joins the catch path below.
                        if (isSuccess == false)
                            throw new Exception();

                        await requestUIService.EndRequestUIUpdate();
                    }
                    catch(Exception exc)
                    {
                        // A Flurl HTTP failure, thrown directly or wrapped one level deep, shows
                        // the general RPC error. Anything else, including the exception thrown for
                        // a false result, shows the base error.
                        if (exc is FlurlHttpException || exc.InnerException is FlurlHttpException)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        }
                        else
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.BaseError);
                        }
                    }
                    finally
                    {
                        IsRequesting = false;
                    }
                }, false);
        }

        public RelayCommand DeclineInviteCommand
        {
            get => new RelayCommand(
                async () =>
                {
                    try
                    {
                        IsRequesting = true;
                        requestUIService.StartRequestUIUpdate();

                        //do rpc request
                        if (Notification.RpcNotification.RpcType.StartsWith("teams.slave.new_invite"))
                        {
                            await notificationService.DeclineFamilyInvite(Notification);
                        }
                        else 
                        {
                            await notificationService.DeclineVaultInvite(Notification);
                        }

                        await requestUIService.EndRequestUIUpdate();
                        // Only a successful decline reaches this point. It waits 750 ms and then
                        // refreshes the account status with no cancellation.
                        await Task.Delay(750);
                        await SimpleIoc.Default.GetInstance<AccountService>()?.UpdateAccountStatusAsync(CancellationToken.None);
                    }
                    catch(ResponseException rpcExc)
                    {
                        // ResponseException is caught before the general handler. Response code
                        // 404 is reported as invite-not-found, and any other code as the general
                        // RPC error.
                        if (rpcExc.ResponseCode == 404)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteNotFound);
                        }
                        else
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        }
                    }
                    catch(Exception exc)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                    }
                    finally
                    {
                        IsRequesting = false;
                    }
                }, false);
        }

        public RelayCommand AcceptInviteCommand
        {
            get => new RelayCommand(
                async () =>
                {
                    try
                    {
                        IsRequesting = true;
                        requestUIService.StartRequestUIUpdate();

                        //do rpc request
                        if (Notification.RpcNotification.RpcType == "teams.slave.new_invite")
                        {
                            await notificationService.AcceptFamilyInvite(Notification);
                        }
                        else 
                        {
                            await notificationService.AcceptVaultInvite(Notification);
                        }

                        await requestUIService.EndRequestUIUpdate();
                    }
                    catch(ResponseException rpcExc)
                    {
                        // Same mapping as the decline command: 404 shows invite-not-found, and any
                        // other response code shows the general RPC error.
                        if (rpcExc.ResponseCode == 404)
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.InviteNotFound);
                        }
                        else
                        {
                            await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        }
                    }
                    catch(Exception exc)
                    {
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                    }
                    finally
                    {
                        IsRequesting = false;
                    }
                }, false);
        }

        public RelayCommand ShareInviteCommand
        { 
            get => new RelayCommand(
                () =>
                {
                    // Reads the payload as an InviteUpdatedEvent to get the vault UUID.
                    var notificationEvent = Notification.GetNotificationData<InviteUpdatedEvent>();
                    var uuid = notificationEvent.VaultUUID;

                    // Only a vault with that UUID and a zero Removed flag qualifies. Without a
                    // match the command does nothing.
                    var foundVault = vaultsService.Vaults.FirstOrDefault(item => item.VaultUUID == uuid && item.RpcVault.Removed == 0);
                    if (foundVault != null)
                    {
                        ExternalNavigationViewModel externalNavViewModel = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                        // Selects the vault first, then opens it for editing.
                        externalNavViewModel.ChangeSelectedVaultExternal(foundVault);
                        externalNavViewModel.StartEditExternalVault(foundVault);
                    }
                }, false);
        }

        public RelayCommand OpenVault
        {
            get => new RelayCommand(
                () =>
                {
                    // Delegates to ShareInviteCommand. That getter always builds a new command, so
                    // the null check never skips it.
                    ShareInviteCommand?.Execute(null);
                }, false);
        }

        public void OpenButton()
        {
            // Unlike ShareInviteCommand, this reads the payload as InviteConfirmedEvent and
            // matches on UUID alone, so removed vaults also qualify. The found vault is selected
            // with both extra flags false and is not opened for editing.
            var notificationEvent = Notification?.GetNotificationData<InviteConfirmedEvent>();
            var uuid = notificationEvent.VaultUUID;
            var foundVault = vaultsService.Vaults.FirstOrDefault(item => item.VaultUUID == uuid);
            if (foundVault != null)
            {
                ExternalNavigationViewModel externalNavViewModel = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                externalNavViewModel.ChangeSelectedVaultExternal(foundVault, false, false);
            }
        }
    }
}
