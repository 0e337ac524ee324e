/*
 * Backs the dialog that creates a new vault. VaultName starts as a localized default, and
 * SaveCommand asks the vaults service to create a vault under that name, closing the dialog on
 * success. Both commands close the DialogBase passed to the constructor. SaveCommand starts the
 * request UI before the call and ends it afterwards, showing the general RPC error on any failure.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Models;
using Passwarden.App.Helpers;
using System.Windows.Threading;

using Passwarden.App.AppServices;
using Flurl.Http;

using MetroLog;
using static Passwarden.App.AppServices.VaultsService;

namespace Passwarden.App.ViewModels
{
    public class AddVaultDialogViewModel : ViewModelBase
    {
        private IRequestUIService requestUIService;
        private IVaultsService vaultsService;
        private DialogBase dialog;
        private string vaultName;
        private bool isCreateEnbaled;
        private bool isRequesting;

        private MetroLog.ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<AddVaultDialogViewModel>();

        public string VaultName
        {
            get => vaultName;
            set => Set(ref vaultName, value);
        }

        public bool IsCreateEnabled
        {
            get => isCreateEnbaled;
            set => Set(ref isCreateEnbaled, value);
        }

        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }

        public AddVaultDialogViewModel(DialogBase dialog)
        {
            this.dialog = dialog;
            vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            // Preset so the dialog opens with the localized default name. SaveCommand falls back
            // to the same key if the field is blanked.
            VaultName = "VAULT".GetLocalizedString();
        }

        public RelayCommand SaveCommand 
        { 
            // A new RelayCommand is built on each read. The false argument is MvvmLight's
            // keepTargetAlive flag, so the command holds the lambda's target weakly.
            get => new RelayCommand(
                async () =>
                {
                    try
                    {
                        IsRequesting = true;
                        requestUIService.StartRequestUIUpdate();
                        
                        // Null or whitespace-only names fall back to the localized default, so "
                        // " creates a vault with the "VAULT" string. The second argument is passed
                        // as null.
                        var isSuccess = await vaultsService.CreateVault(string.IsNullOrWhiteSpace(VaultName) ? "VAULT".GetLocalizedString() : VaultName, null);
                        if (isSuccess == true)
                        {
                            await requestUIService.EndRequestUIUpdate();
                            dialog.Close();
                        }
                        else
                        {
                            // A false result is turned into an exception so it takes the same
                            // catch path and error display as a failed request.
                            throw new Exception();
                        }
                    }
                    catch(Exception e)
                    {
                        // The dialog stays open on failure. IsRequesting is cleared here so the
                        // view leaves its requesting state.
                        await requestUIService.EndRequestUIUpdate(RequestUIHelper.GeneralRpcError);
                        IsRequesting = false;
                    }
                }, false);
        }

        public RelayCommand CancelCommand 
        { 
            get => new RelayCommand(
                () => 
                {
                    // Closes without creating anything or touching the request UI.
                    dialog.Close();
                }, false);
        }
    }
}
