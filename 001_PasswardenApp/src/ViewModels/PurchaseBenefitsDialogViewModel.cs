/*
 * Backs a dialog about the free device limit, offering a way to purchases or a plain close. The
 * constructor resolves services, fills the description with FreeDevicesLimit, marks
 * PurchaseBenefitDialog as the current dialog in DialogsManager and sets IsGuest from the account.
 * Both commands set the current dialog back to None before closing. They set DialogResult to true
 * for the purchase path and false for a dismissal.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using static Passwarden.App.Models.Storage;
using System;


namespace Passwarden.App.ViewModels
{
    public class PurchaseBenefitsDialogViewModel : ViewModelBase
    {
        Passwarden.App.AppServices.IRequestUIService requestUIService;
        AccountService accountService;
        IMessenger messenger;
        DialogsManager dialogsManager;
        /// <summary>
        /// Passed in through the constructor; both commands set its result and close it.
        /// </summary>
        DialogBase dialog;

        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }
        bool isRequesting;

        public string DialogTitle
        {
            get => dialogTitle;
            set => Set(ref dialogTitle, value);
        }

        string dialogTitle;

        public string DialogDescription
        {
            get => dialogDescription;
            set => Set(ref dialogDescription, value);
        }
        string dialogDescription;

        public bool IsGuest
        {
            get => isGuest;
            set => Set(ref isGuest, value);
        }
        private bool isGuest;

        public PurchaseBenefitsDialogViewModel(DialogBase dialog)
        {
            this.dialog = dialog;

            this.requestUIService = SimpleIoc.Default.GetInstance<Passwarden.App.AppServices.IRequestUIService>();
            this.accountService = SimpleIoc.Default.GetInstance<AccountService>();
            this.messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            this.dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();

            // The limit is turned into a string and inserted into the localized text as its
            // argument.
            DialogDescription = "DEVICES_ALERT_DESCRIPTION".GetLocalizedStringWithArg(accountService.FreeDevicesLimit.ToString());

            // Recorded as the open dialog, and each command resets it to None before closing.
            SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.PurchaseBenefitDialog;

            // Copied once at construction, so later changes to the account do not update IsGuest.
            if (Account.IsGuestAccount)
            {
                IsGuest = true;
            }
            else
            {
                IsGuest = false;
            }
        }

        public RelayCommand ToPurchasesCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        // The order is: clear the current dialog, set the result, close, and only
                        // then send NavigateOnPurchases.
                        SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
                        dialog.DialogResult = true;
                        dialog.Close();
                        messenger.SendEx(AppMessages.NavigateOnPurchases);
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public RelayCommand CloseCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
                        // False lets the caller tell a plain dismissal apart from the purchase
                        // path, which sets true.
                        dialog.DialogResult = false;
                        dialog.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }


    }
}
