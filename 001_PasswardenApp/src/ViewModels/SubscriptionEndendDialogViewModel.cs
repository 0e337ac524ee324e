/*
 * Backs the dialog shown when a subscription has ended. It builds the description from a localized
 * string that takes the account's FreeDevicesLimit, and it announces that the dialog started. Both
 * commands set the dialog's bool result, close the dialog and announce that it closed. Accepting
 * requests the purchases page through NavigateOnPurchases, which ShellViewModel handles. Declining
 * clears DialogsManager's open-dialog marker itself.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using System;

namespace Passwarden.App.ViewModels
{
    public class SubscriptionEndendDialogViewModel
    {
        private static IMailingService mailingService;
        private static ITrialService trialService;
        private static ISettings settings;
        private static IMessenger messenger;
        public string Data { get; set; }
        private DialogBaseT<bool> dialog;
        public string TextDescription { get; set; }

        /// <summary>
        /// Services are resolved from SimpleIoc once for the type, so they must be registered
        /// before the first dialog is built.
        /// </summary>
        static SubscriptionEndendDialogViewModel()
        {
            mailingService = SimpleIoc.Default.GetInstance<IMailingService>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
            settings = SimpleIoc.Default.GetInstance<ISettings>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
        }
        public SubscriptionEndendDialogViewModel(DialogBaseT<bool> dialog)
        {
            this.dialog = dialog;
            TextDescription = "DEVICES_ALERT_DESCRIPTION".GetLocalizedStringWithArg(SimpleIoc.Default.GetInstance<AccountService>().FreeDevicesLimit.ToString());
            // Sent as soon as the view model is constructed.
            messenger.SendEx(AppMessages.SubscriptionEndedDialogStarted);
        }
        /// <summary>
        /// Built anew on each read. The result is set before Close so it is in place when the
        /// dialog closes. Navigation is requested before closing, and ShellViewModel's handler for
        /// it also resets CurrentOpenedDialog.
        /// </summary>
        public RelayCommand AcceptInvite
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        dialog.ResultObject = true;
                        messenger.SendEx(AppMessages.NavigateOnPurchases);
                        dialog.Close();
                        messenger.SendEx(AppMessages.SubscriptionEndedDialogClosed);
                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Works like AcceptInvite but sends no navigation message, so it resets
        /// CurrentOpenedDialog itself.
        /// </summary>
        public RelayCommand DeclineInvite
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        dialog.ResultObject = false;
                        dialog.Close();
                        SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
                        messenger.SendEx(AppMessages.SubscriptionEndedDialogClosed);
                    }
                    catch (Exception ex)
                    {
                    }
                });
            }
        }
    }
}
