/*
 * Coordinates which dialog or page the shell shows, recording the active one in
 * CurrentOpenedDialog so only one starts at a time. Callers go through StartSomeDialog, which
 * refuses while another is recorded and hands off to a per-type start method. Some of these record
 * the state and end the blur overlay; others only show a modal. Messenger handlers react to
 * account-status, subscription-dialog and team-invite messages. The team-invite and account-status
 * handlers, like ReloadDevicesOverFlowPage, are the places in this class that set the state back
 * to None. Several steps resolve further services from SimpleIoc at call time.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using RpcClient.Rpc.Extended;
using System;
using System.Threading.Tasks;
using UAM_WPF;

namespace Passwarden.App.AppServices
{
    public class DialogsManager : PropertyChangedBase
    {
        /// <summary>
        /// Fetched from the default log manager on each access rather than stored.
        /// </summary>
        static ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<DialogsManager>();
        public DialogsManager(IMessenger messenger, ISettings settings, IVaultsService vaultsService, IShellNavigationService shellNavigationService, IExternalNavigationService externalNavigationService, IOnBoardingService onBoardingService, ITrialService trialService, AccountService accountService, IBlurRequestUIService blurRequestUIService, IRequestUIService requestUIService)
        {
            this.messenger = messenger;
            this.settings = settings;
            this.vaultsService = vaultsService;
            this.accountService = accountService;
            this.blurRequestUIService = blurRequestUIService;
            this.requestUIService = requestUIService;
            this.trialService = trialService;
            this.externalNavigationService = externalNavigationService;
            this.shellNavigationService = shellNavigationService;
            // Routes the four messages to the handlers at the end of this class, with this
            // instance as the recipient.
            this.messenger.Subscribe<AppMessages>(AppMessages.AccountStatusChanged, this, OnAccountStatusChanged);
            this.messenger.Subscribe<AppMessages>(AppMessages.SubscriptionEndedDialogStarted, this, ManageSubscriptionStartedDialogState);
            this.messenger.Subscribe<AppMessages>(AppMessages.SubscriptionEndedDialogClosed, this, ManageSubscriptionEndedDialogState);
            this.messenger.Subscribe<AppMessages>(AppMessages.UserInvitedToFamilySSE, this, NavigateOnTeamInvite);
            // Starting at None lets the first StartSomeDialog call pass CanStartDialogs.
            CurrentOpenedDialog = DialogType.None;
        }

        #region Properties

        private IMessenger messenger;
        ISettings settings;
        private IVaultsService vaultsService;
        private IShellNavigationService shellNavigationService;
        private IExternalNavigationService externalNavigationService;
        private ITrialService trialService;
        private AccountService accountService;
        private IBlurRequestUIService blurRequestUIService;
        private IRequestUIService requestUIService;

        private VaultViewModel vaultItem;

        public VaultViewModel VaultItem
        {
            get => vaultItem;
            set { Set(ref vaultItem, value); }

        }


        private bool isOnExternalPages;

        public bool IsOnExternalPages
        {
            get => isOnExternalPages;
            set { Set(ref isOnExternalPages, value); }

        }

        private bool isOnboardingDialogOpened;

        public bool IsOnboardingDialogOpened
        {
            get => isOnboardingDialogOpened;
            set { Set(ref isOnboardingDialogOpened, value); }

        }
        private bool isSubscriptionEndendDialogOpened;

        public bool IsSubscriptionEndendDialogOpened
        {
            get => isSubscriptionEndendDialogOpened;
            set { Set(ref isSubscriptionEndendDialogOpened, value); }
        }


        private bool isDevicesOverflowDialogOpened;

        public bool IsDevicesOverflowDialogOpened
        {
            get => isDevicesOverflowDialogOpened;
            set { Set(ref isDevicesOverflowDialogOpened, value); }
        }


        private bool isTrialNotificationsDialogOpened;

        public bool IsTrialNotificationsDialogOpened
        {
            get => isTrialNotificationsDialogOpened;
            set { Set(ref isTrialNotificationsDialogOpened, value); }
        }





        /// <summary>
        /// The one dialog or page this manager treats as active; StartSomeDialog proceeds only
        /// while it is None.
        /// </summary>
        private DialogType currentOpenedDialog;

        public DialogType CurrentOpenedDialog
        {
            get => currentOpenedDialog;
            set { Set(ref currentOpenedDialog, value); }
        }


        /// <summary>
        /// Latest team-invite notification found by GetFamilyNotification; it keeps its earlier
        /// value when a fetch finds none.
        /// </summary>
        public InternalNavigationNotificationSSEItem notificationSSEItem { get; set; }
        #endregion



        /// <summary>
        /// Completes synchronously despite the Task: true only while no dialog is recorded.
        /// </summary>
        public async Task<bool> CanStartDialogs()
        {

            if (CurrentOpenedDialog == DialogType.None)
                return true;

            return false;
        }


        /// <summary>
        /// Returns false when a dialog is already recorded, when the type has no branch here, or
        /// when a start method throws; otherwise it returns the start method's result. Onboarding
        /// is the only type recorded here before its start method runs. The other types record
        /// their state inside their own methods, if at all.
        /// </summary>
        public async Task<bool> StartSomeDialog(DialogType dialogType, bool isRepeatedOnBoarding = false)
        {
            try
            {
                if (await CanStartDialogs())
                {
                    if (DialogType.NotificationToFamily == dialogType)
                    {
                        return await StartFamilyNotificationDialog();
                    }
                    else if (DialogType.Onboarding == dialogType)
                    {
                        CurrentOpenedDialog = DialogType.Onboarding;
                        return await StartOnboardingDialog(isRepeatedOnBoarding);
                    }
                    else if (DialogType.SubscriptionEnded == dialogType)
                    {
                        return await StartSubscriptionEndedDialog();
                    }
                    else if (DialogType.SubscriptionEndedWithoutNotification == dialogType)
                    {
                        return await StartSubscriptionEndedDialogWithoutNotification();
                    }

                    else if (DialogType.SubscriptionUpdated == dialogType)
                    {
                        return await StartSubscriptionUpdatedDialog();
                    }

                    else if (DialogType.DevicesOverflow == dialogType)
                    {
                        return await StartDevicesOverflowDialog();
                    }

                    else if (DialogType.PurchaseBenefitDialog == dialogType)
                    {
                        return await StartPurchasesBenefitDialog();
                    }
                    else if (dialogType == DialogType.FastAddUser)
                    {
                        return await StartAddingsUserDialog();
                    }
                    else if (dialogType == DialogType.ImportWizardFromOnbording)
                    {
                        return await ImportWizardFromOnbording();
                    }

                }
            }
            catch (Exception ex)
            {
            }


            return false;
        }



        /// <summary>
        /// Re-authenticates with the stored refresh token and refreshes account status, then clears
        /// the state on the container's DialogsManager so new dialogs can start. If the account is
        /// no longer over the device limit, stored purchases and the subscription list are cleared
        /// before MasterFinished. Returns true; if any step throws, the later steps are skipped and
        /// it returns false.
        /// </summary>
        public async Task<bool> ReloadDevicesOverFlowPage()
        {
            try
            {
                var acc = SimpleIoc.Default.GetInstance<AccountService>();

                var svc = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();

                await svc.LoginWithRefreshToken(svc.RefreshToken);


                await acc.UpdateAccountStatusAsync();


                SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;

                if (acc.DevicesOverflow == false)
                {
                    await SimpleIoc.Default.GetInstance<PurchasesService>().ClearAll();
                    SimpleIoc.Default.GetInstance<PurchasesViewModel>().ClearSubs();
                }
                await acc.MasterFinished();
                return true;
            }
            catch (Exception ex)
            {
            }
            return false;
        }




        /// <summary>
        /// Loads the invite first so notificationSSEItem is set before the family view is navigated
        /// to. It then records the state and ends the blur overlay.
        /// </summary>
        private async Task<bool> StartFamilyNotificationDialog()
        {

            await GetFamilyNotification();
            SimpleIoc.Default.GetInstance<ShellViewModel>().OnFamilyNavigate();
            CurrentOpenedDialog = DialogType.NotificationToFamily;
            blurRequestUIService.EndRequestUIUpdate();
            return true;

        }

        /// <summary>
        /// Free users get the benefits modal after the options selection is cleared and its item's
        /// icon and foreground are reset; paid users get a navigate message instead.
        /// CurrentOpenedDialog is not changed, and the result is always true.
        /// </summary>
        private async Task<bool> StartPurchasesBenefitDialog()
        {

            if (!accountService.AccountStatus.IsPaidUser)
            {
                var externalNavigation = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                if (externalNavigation.SelectedOptionsItem != null)
                {
                    (externalNavigation.SelectedOptionsItem as ExternalNavigationItem).SideIconKey = "SettingsSideIcon";
                    (externalNavigation.SelectedOptionsItem as ExternalNavigationItem).Foreground = System.Windows.Media.Brushes.White;
                }

                externalNavigation.SelectedOptionsItem = null;
                var purchasesDialog = new PurchaseBenefitsDialog();

                await purchasesDialog.ShowAsync();
            }
            else
            {
                messenger.SendEx(AppMessages.NavigateOnPurchases);
            }




            return true;
        }

        private async Task<bool> StartAddingsUserDialog()
        {
            var dialog = new FastAddUserDialog();
            await dialog.ShowAsync();
            return true;

        }

        /// <summary>
        /// When the import dialog returns false, onboarding is requested again through
        /// StartSomeDialog, so it still has to pass CanStartDialogs. Exceptions are swallowed and
        /// the result is always true.
        /// </summary>
        private async Task<bool> ImportWizardFromOnbording()
        {
            try
            {
                var dialog = new ImportMasterDialog();
                var res = await dialog.ShowAsync();
                if (res == false)
                {
                    await StartSomeDialog(DialogType.Onboarding, false);
                }
            }
            catch (Exception ex)
            {
            }


            return true;
        }


        /// <summary>
        /// Stops at the first notification of type "teams.slave.new_invite".
        /// </summary>
        private async Task GetFamilyNotification()
        {
            var rpcserver = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            var notifications = await rpcserver.GetAllNotification();
            foreach (var notification in notifications)
            {
                if (notification.RpcType == "teams.slave.new_invite")
                {
                    var familyNotification = new InternalNavigationNotificationSSEItem(notification);
                    notificationSSEItem = familyNotification;
                    break;
                }
            }
        }

        /// <summary>
        /// StartSomeDialog has already recorded Onboarding before this runs; the flag passes
        /// straight to the onboarding service.
        /// </summary>
        private async Task<bool> StartOnboardingDialog(bool isrepeated = false)
        {

            var dialogmanager = SimpleIoc.Default.GetInstance<IOnBoardingService>();
            await dialogmanager.ShowOnBoardingDialog(isrepeated);

            return true;

        }

        /// <summary>
        /// Count of debounced calls still waiting, shared by StartDevicesOverflowDialog and
        /// OnAccountStatusChanged.
        /// </summary>
        int StartDialogDebounce { get; set; }
        async Task<bool> StartDevicesOverflowDialog()
        {
            try
            {

                // Each call waits 300 ms, and only the one that brings the counter back to zero
                // goes on. For two calls 100 ms apart: at 300 ms the first lowers 2 to 1 and
                // returns; at 400 ms the second lowers 1 to 0 and navigates. Skipped calls still
                // return true.
                StartDialogDebounce += 1;
                await Task.Delay(300);
                StartDialogDebounce -= 1;
                if (StartDialogDebounce != 0)
                    return true;

                // The overflow view is a shell page, not a modal, and the state is recorded only
                // after navigating.
                shellNavigationService.Navigate<DevicesOverflowPageViewModel>(null);

                CurrentOpenedDialog = DialogType.DevicesOverflow;
                blurRequestUIService.EndRequestUIUpdate();
                return true;
            }
            catch (Exception ex)
            {
            }
            return true;
        }

        /// <summary>
        /// Shows one modal for each unprocessed "subscription.expired" notification, one after
        /// another. It acknowledges each after its modal closes and reloads the notification list.
        /// Returns true if at least one was shown; an exception ends the loop and keeps the value
        /// reached so far.
        /// </summary>
        private async Task<bool> StartSubscriptionEndedDialog()
        {
            bool dialogShowed = false;

            try
            {
                var rpcservice = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
                var notifications = await rpcservice.GetAllNotification();
                foreach (var notification in notifications)
                {
                    if (notification.RpcType == "subscription.expired" && notification.IsProcessed == false)
                    {
                        var dialog = new SubscriptionEndendDialog();
                        CurrentOpenedDialog = DialogType.SubscriptionEnded;
                        await dialog.ShowAsync();
                        dialogShowed = true;
                        await rpcservice.AcknowledgeMassNotification(new[] { notification.Id });
                        SimpleIoc.Default.GetInstance<INotificationService>().ReinitList();
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return dialogShowed;
        }

        private async Task<bool> StartSubscriptionUpdatedDialog()
        {
            bool dialogShowed = false;
            try
            {
                // SubscriptionEnded is recorded before the check, so the state changes even when
                // the user is not free and no dialog appears.
                CurrentOpenedDialog = DialogType.SubscriptionEnded;
                if (accountService.CurrentUserSubscriptionType == SubscriptionType.FreeUser)
                {
                    var dialog = new SubscriptionEndendDialog();
                    await dialog.ShowAsync();
                    dialogShowed = true;
                }

            }
            catch (Exception ex)
            {
            }
            return dialogShowed;
        }




        /// <summary>
        /// Decides from the account's expiry flag alone, without a server notification. Returns
        /// false when the account is not expired or while onboarding is open, and logs any
        /// exception.
        /// </summary>
        private async Task<bool> StartSubscriptionEndedDialogWithoutNotification()
        {
            bool dialogShowed = false;
            try
            {

                if (accountService.IsSubscriptionExpired)
                {


                    var onbordingIsOpened = SimpleIoc.Default.GetInstance<IOnBoardingService>().IsDialogOpenNow;

                    if (onbordingIsOpened)
                        return dialogShowed;


                    if (!onbordingIsOpened)
                    {
                        var dialog = new SubscriptionEndendDialog();
                        CurrentOpenedDialog = DialogType.SubscriptionEnded;
                        await dialog.ShowAsync();
                        dialogShowed = true;

                        return dialogShowed;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("DialogManager.StartSubscriptionEndedDialogFromOnboarding Exception" + ex.Message);
            }
            return dialogShowed;
        }



        /// <summary>
        /// Acts only when the overflow page is current: it clears the state and runs
        /// MasterFinished; other states are left alone.
        /// </summary>
        private async void NavigateOnTeamInvite()
        {
            if (CurrentOpenedDialog == DialogType.DevicesOverflow)
            {
                CurrentOpenedDialog = DialogType.None;

                await accountService.MasterFinished();
            }

        }



        /// <summary>
        /// Acts for a free account that is not waiting for master and is over the device limit. It
        /// debounces on the same counter as StartDevicesOverflowDialog, so only the last call of an
        /// overlapping burst from either method proceeds. Unless the overflow page or family
        /// notification is current, or team invites exist, it then runs MasterFinished and clears
        /// the state.
        /// </summary>
        private async void OnAccountStatusChanged()
        {
            if (accountService.IsWaitingForMaster == false)
            {
                if (accountService.CurrentUserSubscriptionType == SubscriptionType.FreeUser)
                {
                    if (accountService.DevicesOverflow)
                    {
                        StartDialogDebounce += 1;
                        await Task.Delay(300);
                        StartDialogDebounce -= 1;
                        if (StartDialogDebounce != 0)
                            return;
                        if (CurrentOpenedDialog != DialogType.DevicesOverflow &&
                        CurrentOpenedDialog != DialogType.NotificationToFamily &&
                         accountService.HasTeamInvites == false
                        )
                        {
                            await accountService.MasterFinished();
                            CurrentOpenedDialog = DialogType.None;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors the subscription-ended dialog's open message into
        /// IsSubscriptionEndendDialogOpened; CurrentOpenedDialog is not touched.
        /// </summary>
        private async void ManageSubscriptionStartedDialogState()
        {
            IsSubscriptionEndendDialogOpened = true;
        }

        /// <summary>
        /// Clears the flag on the matching closed message.
        /// </summary>
        private async void ManageSubscriptionEndedDialogState()
        {
            IsSubscriptionEndendDialogOpened = false;
        }

    }
}
