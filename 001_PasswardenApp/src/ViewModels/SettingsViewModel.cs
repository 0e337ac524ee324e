/*
 * Backs the settings screen by exposing lock, auto-lock, theme, account, subscription and device
 * values for binding, persisting user changes through ISettings and announcing them with messenger
 * messages. Messages subscribed in the constructor drive most updates. Login loads the stored lock
 * values while the onLoginInitialization flag keeps the setters from writing them back. Account
 * status changes refresh the premium, subscription and device text. Family and onboarding messages
 * add entries to the navigation list built by InitItemsSource. Commands open dialogs, switch the
 * theme and log out, and auto-lock changes are saved only after a one-second debounce.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.Views;
using GalaSoft.MvvmLight.Messaging;

namespace Passwarden.App.ViewModels
{
    public class SettingsViewModel : ViewModelBase
    {
        private IManageFamilyService manageFamilyService;

        public InternalNavigationView NavigationView { get; internal set; }
        private IThemeService themeService;
        private AccountService accountService;
        private IMessenger messenger;
        private ISettings settings;
        private ITrialService trialService;
        private IUpdateService updateService;
        private IMailingService mailingService;
        /// <summary>
        /// While true, the lock setters only update the bound value and skip saving to settings and
        /// sending messages; OnLogin and UpdateAutoLockValue set it around their loads so values
        /// just read from settings are not written back or announced again.
        /// </summary>
        public bool onLoginInitialization = false;

        /// <summary>
        /// Remaining-attempts count handed to RecreateRecoveryDialog and replaced by the dialog's
        /// result; it is reset to 5 whenever the shell switches to the External part, and a result
        /// of 0 logs the user out.
        /// </summary>
        private int tryEnterMasterPassForShowRecoveryCount = 0;

        #region properties

        private bool isBlockChecked;

        private bool isBlockOnSleepChecked;

        private int autoLockValue;

        private bool isDarkThemeOn;

        private bool isPremium;

        private string appVersion;

        private string userEmail;

        private int totalDevicesAmount;

        private int loginDeviceNumber;

        private int userDevicesLimit;

        private string userDevicesString;

        private string userSubscrioption;

        private bool isGuest;

        private ObservableCollection<InternalNavigationItem> itemsSource;
        private DashBoardService dashBoard;

        public IOnBoardingService OnBoardingService { get; }

        public bool IsBlockChecked
        {
            get => isBlockChecked;
            set
            {
                // The bound value changes first; saving "lockState" and sending LockStateChanged
                // happen only for changes made outside login loading.
                Set(ref isBlockChecked, value);
                if (!onLoginInitialization)
                {
                    settings.Set("lockState", value);
                    messenger.SendEx(AppMessages.LockStateChanged);
                }
            }
        }

        public bool IsBlockOnSleepChecked
        {
            get => isBlockOnSleepChecked;
            set
            {
                Set(ref isBlockOnSleepChecked, value);
                if (!onLoginInitialization)
                {
                    settings.Set("lockOnSleep", value);
                    messenger.SendEx(AppMessages.LockOnSleepChanged);
                }
            }
        }

        public int AutoLockValue
        {
            get => autoLockValue;
            set
            {
                // ChangeAutoLockTimer is started without being awaited, so the setter returns at
                // once and "lockTime" is written only after the debounce delay.
                Set(ref autoLockValue, value);
                if (!onLoginInitialization)
                {
                    ChangeAutoLockTimer(autoLockValue);
                }
            }
        }

        public bool IsDarkThemeOn
        {
            get => isDarkThemeOn;
            set
            {
                Set(ref isDarkThemeOn, value);
            }
        }

        public bool IsPremium
        {
            get => isPremium;
            set
            {
                Set(ref isPremium, value);
            }
        }

        public string AppVersion
        {
            get => appVersion;
            set
            {
                Set(ref appVersion, value);
            }
        }

        public string UserEmail
        {
            get => userEmail;
            set
            {
                Set(ref userEmail, value);
            }
        }

        public int TotalDevicesAmount
        {
            get => totalDevicesAmount;
            set
            {
                Set(ref totalDevicesAmount, value);
            }
        }
        public int LoginDeviceNumber
        {
            get => loginDeviceNumber;
            set
            {
                Set(ref loginDeviceNumber, value);
            }
        }
        public int UserDevicesLimit
        {
            get => userDevicesLimit;
            set
            {
                Set(ref userDevicesLimit, value);
            }
        }
        public string UserDevicesString
        {
            get => userDevicesString;
            set
            {
                Set(ref userDevicesString, value);
            }
        }
        public string UserSubscrioption
        {
            get => userSubscrioption;
            set
            {
                Set(ref userSubscrioption, value);
            }
        }
        public bool IsGuest
        {
            get => isGuest;
            set
            {
                Set(ref isGuest, value);
            }
        }
        public ObservableCollection<InternalNavigationItem> ItemsSource
        {
            get => itemsSource;
            set
            {
                Set(ref itemsSource, value);
            }
        }
        #endregion properties

        public SettingsViewModel(
            IThemeService themeService,
            IMessenger messenger,
            AccountService accountService,
            ISettings settings,
            ITrialService trialService,
            IMailingService mailingService,
            IUpdateService updateService,
            IOnBoardingService onBoardingService,
            IShellNavigationService shellNavigationService,
            IManageFamilyService manageFamilyService)
        {
            this.themeService = themeService;
            this.accountService = accountService;
            this.settings = settings;
            this.trialService = trialService;
            this.updateService = updateService;
            this.mailingService = mailingService;

            OnBoardingService = onBoardingService;

            // The theme is stored as an int; only a value equal to Theme.Dark turns the toggle on,
            // and any other stored value leaves it off.
            IsDarkThemeOn = settings.Get<int>("Theme") == (int)Theme.Dark;

            this.messenger = messenger;

            this.manageFamilyService = manageFamilyService;

            // FamilyInitialized and FamilyAdded share one handler, so either message can add the
            // manage-family navigation item.
            this.messenger.Subscribe(AppMessages.Login, this, OnLogin);
            this.messenger.Subscribe(AppMessages.AccountStatusChanged, this, OnAccountStatusChanged);
            this.messenger.Subscribe(AppMessages.OnBoardingFinished, this, AddOnBoardingItem);
            this.messenger.Subscribe(AppMessages.FamilyInitialized, this, OnFamilyAdded);
            this.messenger.Subscribe(AppMessages.FamilyAdded, this, OnFamilyAdded);
            this.messenger.Subscribe(AppMessages.FamilyLeaved, this, OnFamilyLeaved);

            // Leaving for the External part restores the recovery attempt count to its full value.
            shellNavigationService.PartChanged += ShellNavigationService_PartChanged;



            InitializeAppVersion();

            // Kept so SavePeriod can regenerate expired passwords after the period changes.
            dashBoard = DashBoardService.GetDashBoard();

        }

        /// <summary>
        /// Stores the period as "every%frequency" and regenerates expired passwords only when the
        /// pair differs from the stored one; for example, with "30%2" stored, SavePeriod(30, 2)
        /// returns without writing, while SavePeriod(60, 2) writes "60%2" and regenerates. Parts
        /// that fail to parse count as -1 and 0.
        /// </summary>
        public void SavePeriod(int every, int frequency)
        {
            try
            {
                // A stored value without '%' has no second part; indexing it throws, the inner
                // catch swallows the exception, and the new period is saved anyway.
                try
                {
                    var lastPeriod = settings.Get<string>("period", "", true).Split('%');

                    int oldEvery;
                    if (!int.TryParse(lastPeriod[0], out oldEvery))
                        oldEvery = -1;

                    int oldFrequency;
                    if (!int.TryParse(lastPeriod[1], out oldFrequency))
                        oldFrequency = 0;

                    if (every == oldEvery && frequency == oldFrequency)
                        return;
                }
                catch
                {
                }

                settings.Set("period", $"{every}%{frequency}");

                // The outer catch swallows any failure from saving or regenerating, so callers
                // never see an exception.
                dashBoard.RegenerateExpiredPasswords();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns the raw "every%frequency" string exactly as SavePeriod wrote it.
        /// </summary>
        public string GetPeriod()
        {
            return settings.Get<string>("period");
        }

        /// <summary>
        /// Moves the selection back to the first navigation item, which is security settings after
        /// InitItemsSource, and starts a status refresh without awaiting it; exceptions such as a
        /// null NavigationView or an empty list are swallowed.
        /// </summary>
        private void OnFamilyLeaved()
        {
            try
            {
                NavigationView.SelectedItem = itemsSource[0];
                accountService.UpdateAccountStatusAsync();
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Refreshes the account status first, then adds the manage-family item at most once: only
        /// when the list exists, is non-empty and has no item with that localized title.
        /// </summary>
        private async void OnFamilyAdded()
        {
            try
            {
                await accountService.UpdateAccountStatusAsync();
                if (ItemsSource != null)
                {
                    if (ItemsSource.Count > 0 && !ItemsSource.Any(i => i.Title == "MANAGE_FAMILY".GetLocalizedString()))
                    {
                        var manageFamilyItem = new InternalNavigationFamilyItem()
                        {
                            Title = "MANAGE_FAMILY".GetLocalizedString(),
                            Subtitle = "",
                            IconSource = IconsHelper.GetDrawingImage("FamilyItemIcon"),
                            ManageFamily = new FamilyModel()
                        };
                        // Inserting at Count - 1 places the item just before the last entry; with
                        // the three initial items, Count 3 gives index 2, between account settings
                        // and contact support.
                        ItemsSource.Insert(ItemsSource.Count - 1, manageFamilyItem);
                        // The view model is created after insertion and receives the item and its
                        // FamilyModel.
                        manageFamilyItem.ViewModel = new ManageFamilyViewModel(manageFamilyItem, null, manageFamilyItem.ManageFamily, manageFamilyService, messenger);
                    }
                }
            }
            catch (Exception e)
            {
                e.InnerException?.Message.EndsWith("https://api.vault-service.example/api/v1/teams/status");
            }
        }

        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            if (curPart == ShellNavigationPart.External)
                tryEnterMasterPassForShowRecoveryCount = 5;
        }

        /// <summary>
        /// Builds the three base navigation items. The account subtitle copies UserEmail at build
        /// time, so a later email change does not reach it.
        /// </summary>
        public void InitItemsSource()
        {
            ItemsSource = new ObservableCollection<InternalNavigationItem>()
            {
                new InternalNavigationItem()
                {
                    Title = "SECURITY_SETTINGS".GetLocalizedString(),
                    IconSource = IconsHelper.GetDrawingImage("SettingsSecurityItemIcon"),
                    FrameContent = new SettingsSecurityGrid()
                },
                new InternalNavigationItem
                {
                    Title = "ACCOUNT_SETTINGS".GetLocalizedString(),
                    Subtitle = UserEmail,
                    IconSource = IconsHelper.GetDrawingImage("SettingsAccountItemIcon"),
                    FrameContent = new SettingsAccountGrid()
                },
                new InternalNavigationItem
                {
                    Title = "CONTACT_SUPPORT".GetLocalizedString(),
                    IconSource = IconsHelper.GetDrawingImage("SettingsContactSupportItemIcon"),
                }
            };
            // Not awaited: the family item is inserted only after the status refresh completes, so
            // the onboarding item added below may already be in the list by then.
            OnFamilyAdded();

            if (OnBoardingService.IsOnBoardingFinishedShown)
            {
                AddOnBoardingItem();
            }
        }

        public async Task StartOnBoardingAgain()
        {
            await OnBoardingService.RepeatOnBoarding();
        }

        /// <summary>
        /// Reloads "lockTime" under the initialization flag, so the setter neither starts the
        /// debounce nor saves the value back.
        /// </summary>
        public void UpdateAutoLockValue()
        {
            onLoginInitialization = true;
            AutoLockValue = settings.Get<int>("lockTime");
            onLoginInitialization = false;
        }

        /// <summary>
        /// Inserts at the fixed index 2, directly after account settings; it does nothing before
        /// InitItemsSource has built the list, and each call adds another item.
        /// </summary>
        private void AddOnBoardingItem()
        {
            ItemsSource?.Insert(2, new InternalNavigationItem
            {
                Title = "SETTINGS_ONBOARDING_TITLE".GetLocalizedString(),
                IconSource = IconsHelper.GetDrawingImage("SettingsOnBoardingItemIcon")
            });
        }

        private void OnAccountStatusChanged()
        {
            // A missing AccountStatus counts as not premium.
            IsPremium = accountService.AccountStatus?.IsPaidUser ?? false;
            GetSubscriptionStatus();
            GetUserDevicesStatus();
        }
        /// <summary>
        /// Copies the stored lock settings and the login email into the bound properties and marks
        /// the user as not a guest, with saving and messages suppressed for the duration.
        /// </summary>
        private void OnLogin()
        {
            onLoginInitialization = true;
            IsBlockChecked = settings.Get<bool>("lockState");
            IsBlockOnSleepChecked = settings.Get<bool>("lockOnSleep");
            AutoLockValue = settings.Get<int>("lockTime");
            UserEmail = accountService.Login;
            IsGuest = false;
            onLoginInitialization = false;
        }

        /// <summary>
        /// Counts ChangeAutoLockTimer calls still inside their one-second wait.
        /// </summary>
        private int autoLockDebounce = 0;

        /// <summary>
        /// Each call increments the counter, waits one second and decrements it, and only the call
        /// that brings it to zero saves. For example, setting 5, 10 and 15 within a second raises
        /// the counter to 3; the first two decrements leave 2 and 1, and the third reaches 0 and
        /// saves 15 before sending LockTimeChanged.
        /// </summary>
        private async Task ChangeAutoLockTimer(int newValue)
        {
            autoLockDebounce++;
            await Task.Delay(1000);
            autoLockDebounce--;
            if (autoLockDebounce == 0)
            {
                settings.Set("lockTime", newValue);
                messenger.SendEx(AppMessages.LockTimeChanged);
            }
        }

        /// <summary>
        /// Shows two parts when the product build part is 0 and three otherwise; for example, file
        /// version 2.1 with build 0 gives "2.1", and with build 3 gives "2.1.3".
        /// </summary>
        private void InitializeAppVersion()
        {
            var appVersion = updateService.AppVersion;
            if (appVersion.ProductBuildPart == 0)
                this.AppVersion = $"{appVersion.FileMajorPart}.{appVersion.FileMinorPart}";
            else
                this.AppVersion = $"{appVersion.FileMajorPart}.{appVersion.FileMinorPart}.{appVersion.ProductBuildPart}";
        }

        public async Task SendSupportMail()
        {
            await mailingService.SendSupportMail();
        }

        /// <summary>
        /// Chooses the plan title from the current subscription type; any type other than Family,
        /// Personal or Business falls back to the localized free-plan title.
        /// </summary>
        public void GetSubscriptionStatus()
        {
            var flag = accountService.SubscriptionStatusNumbers;
            var sType = accountService.CurrentUserSubscriptionType;
            var title = "";
            if (sType == SubscriptionType.Family)
            {
                title = $"Passwarden Family ";
            }
            else if (sType == SubscriptionType.Personal)
            {
                title = $"Passwarden Personal ";
            }
            else if (sType == SubscriptionType.Business)
            {
                title = $"Passwarden Business ";
            }
            else
            {
                title = "Passwarden " + "FREE_PLAN_TITLE".GetLocalizedString();
            }
            this.UserSubscrioption = title;
        }

        /// <summary>
        /// Copies the device counts from accountService. For free users it compares
        /// TotalDevicesAmount with UserDevicesLimit; for example, with a limit of 3, a total of 3
        /// shows the count text and 4 shows the exceeded title. Every other subscription shows the
        /// unlimited text.
        /// </summary>
        public async void GetUserDevicesStatus()
        {

            UserDevicesLimit = accountService.FreeDevicesLimit;
            TotalDevicesAmount = accountService.TotalDevicesAmount;
            LoginDeviceNumber = accountService.LoginDeviceNumber;

            if (accountService.CurrentUserSubscriptionType == SubscriptionType.FreeUser)
            {

                if (TotalDevicesAmount <= UserDevicesLimit)
                {
                    // The displayed count is built from trialService values, while the comparison
                    // above uses the accountService numbers.
                    UserDevicesString = "SETTINGS_DEVICES_COUNT".GetLocalizedStringWithArg(trialService.TotalDevicesAmount + "/" + trialService.DevicesLimit);
                }
                if (TotalDevicesAmount > UserDevicesLimit)
                {
                    UserDevicesString = "DEVICES_ALERT_EXCEEDED_TITLE".GetLocalizedString();
                }
            }
            else if (accountService.CurrentUserSubscriptionType != SubscriptionType.FreeUser)
            {
                UserDevicesString = "UNLIMITED".GetLocalizedString();
            }


        }
        #region commands
        /// <summary>
        /// Each getter call builds a new RelayCommand, so the dialog opens from whichever instance
        /// the binding holds.
        /// </summary>
        public RelayCommand ChangeMasterPassCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    var dialog = new ChangeMasterPassDialog();
                    await dialog.ShowAsync();
                });
            }
        }

        public RelayCommand DuressOnCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    var dialog = new CreateDuressPassDialog();
                    await dialog.ShowAsync();
                });
            }
        }

        public RelayCommand CreateRecoveryCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    // The dialog receives the current attempt count and returns the updated one in
                    // ResultObject.
                    var recreateRecoveryDialog = new RecreateRecoveryDialog(tryEnterMasterPassForShowRecoveryCount);

                    await recreateRecoveryDialog.ShowAsync();

                    tryEnterMasterPassForShowRecoveryCount = recreateRecoveryDialog.ResultObject;

                    // Reaching zero attempts logs the user out.
                    if (tryEnterMasterPassForShowRecoveryCount == 0)
                        await accountService.LogoutAsync();
                });
            }
        }

        public RelayCommand ImportDialogCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    var dialog = new ImportMasterDialog();
                    await dialog.ShowAsync();
                });
            }
        }

        public RelayCommand DarkThemeCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // IsDarkThemeOn has already been updated by the binding when this runs; when
                    // it is off, the theme becomes the default Theme value.
                    themeService.Theme = IsDarkThemeOn ? Theme.Dark : default(Theme);
                    // Saved as an int, the same form the constructor reads back to set the toggle.
                    settings.Set("Theme", (int)themeService.Theme);
                });
            }
        }

        public RelayCommand LogoutCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    var modalMessageDialog = new ModalDialog
                        (
                            "LOG_OUT".GetLocalizedString(),
                            "LOG_OUT_TEXT".GetLocalizedString(),
                            "LOG_OUT".GetLocalizedString()
                        );
                    await modalMessageDialog.ShowAsync();
                    // A null ResultObject or a false result counts as cancel, and the user stays
                    // logged in.
                    if (modalMessageDialog.ResultObject?.Result == true)
                    {
                        await accountService.LogoutAsync();
                    };
                });
            }
        }

        public RelayCommand StartNewAccountFromGuest
        {
            get
            {
                return new RelayCommand(async () =>
                {

                    var modalMessageDialog = new ModalDialog
                        (
                            "PROCEED".GetLocalizedString(),
                            "GUEST_MIGRATION_ALERT_TEXT".GetLocalizedString(),
                            "PROCEED".GetLocalizedString()
                        );
                    await modalMessageDialog.ShowAsync();
                    if (modalMessageDialog.ResultObject?.Result == true)
                    {
                        // The migration flag is written before logout so that it is already stored
                        // when the logout runs.
                        settings.Set("WantToMigrate", true, true);
                        await accountService.LogoutAsync();
                    };
                });
            }
        }
        #endregion commands
    }
}
