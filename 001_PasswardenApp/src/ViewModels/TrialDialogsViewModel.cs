/*
 * Backs a two-button dialog that shows a notification's text and reports the user's answer as a
 * bool: accepting stores true, declining stores false, and either one then closes the dialog.
 */
using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;

namespace Passwarden.App.ViewModels
{
    public class TrialDialogsViewModel
    {
        /// <summary>
        /// These statics are resolved from the container once, when the type is first used, and are
        /// shared by all instances.
        /// </summary>
        private static IMailingService mailingService = SimpleIoc.Default.GetInstance<IMailingService>();
        private static ITrialService trialService = SimpleIoc.Default.GetInstance<ITrialService>();
        private static ISettings settings = SimpleIoc.Default.GetInstance<ISettings>();
        private static IMessenger messenger = SimpleIoc.Default.GetInstance<IMessenger>();
        private DialogBaseT<bool> dialog;
        public string Data { get; set; }
        public string TextDescription { get; set; }

        public TrialDialogsViewModel(DialogBaseT<bool> dialog, InternalNavigationNotificationSSEItem sseNotification)
        {
            this.dialog = dialog;
            // Only the notification text is read; the notification object itself is not kept.
            TextDescription = sseNotification.NotificationText;
        }

        public RelayCommand AcceptInvite
        {

            get
            {
                // Each read of the property builds a new command. The result is set before Close,
                // so it is already in place when the dialog closes.
                return new RelayCommand(async () =>
                {
                    try
                    {
                        dialog.ResultObject = true;
                        this.dialog.Close();
                    }
                    catch (Exception e)
                    {
                        
                        // ignored
                    }
                }, false);
            }
        }

        public RelayCommand DeclineInvite
        {

            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        dialog.ResultObject = false;
                        this.dialog.Close();
                    }
                    catch (Exception e)
                    {
                        
                        // ignored
                    }
                }, false);
            }
        }

    }
}
