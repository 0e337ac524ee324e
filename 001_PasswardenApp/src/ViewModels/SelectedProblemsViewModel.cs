/*
 * Turns dashboard problem lists into navigation items for a list view, and mirrors the lock,
 * theme, version, subscription and device settings on a settings screen. Problem data flows from
 * the dashboard's record-id collections through vaultsService.GetProblemsByType into ItemsSource,
 * which replaces the bound list in one step. The messenger subscriptions set up in the constructor
 * drive the login, account-status, onboarding and family updates. The lock setters write changed
 * values to settings and broadcast a message, except while onLoginInitialization is true, so
 * stored values can be loaded without being written back or announced again. The commands open
 * modal dialogs and, depending on each dialog's result, may log the user out.
 */
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Passwarden.App.ViewModels
{
    public class SelectedProblemsViewModel : InternalCollectionContainer
    {


        private IThemeService themeService;

        private AccountService accountService;

        private IVaultsService vaultsService;

        public GalaSoft.MvvmLight.Messaging.IMessenger messenger;

        private ISettings settings;

        private ITrialService trialService;

        private IMailingService mailingService;

        private IManageFamilyService manageFamilyService;

        private IUpdateService updateService;
        /// <summary>
        /// While true, the lock setters only update the bound value and skip persisting and
        /// messaging; OnLogin and UpdateAutoLockValue raise it around their loads and clear it
        /// afterwards.
        /// </summary>
        public IExternalNavigationService externalNavigationService;
        public bool onLoginInitialization;

        /// <summary>
        /// Remaining attempts handed to the recovery dialog; reset to 5 on entering the External
        /// shell part, replaced by the dialog's result, and a value of 0 triggers logout.
        /// </summary>
        private int tryEnterMasterPassForShowRecoveryCount;

        /// <summary>
        /// OnFamilyLeaved selects the first item of ItemsSource in this view, so it must be
        /// assigned before that message arrives.
        /// </summary>
        public InternalNavigationView NavigationView { get; internal set; }
        public IOnBoardingService OnBoardingService { get; }

        private bool isBlockChecked;
        /// <summary>
        /// Set runs first so the binding updates even during login initialization; otherwise the
        /// value is stored under "lockState" and LockStateChanged is sent so other listeners react.
        /// </summary>
        public bool IsBlockChecked
        {
            get => isBlockChecked;
            set
            {
                Set(ref isBlockChecked, value);
                if (!onLoginInitialization)
                {
                    settings.Set("lockState", value);
                    messenger.SendEx(AppMessages.LockStateChanged);
                }
            }
        }

        private bool isBlockOnSleepChecked;
        /// <summary>
        /// Same pattern as IsBlockChecked, using the "lockOnSleep" key and the LockOnSleepChanged
        /// message.
        /// </summary>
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

        private int autoLockValue;
        /// <summary>
        /// Instead of writing settings directly, the value goes to the debounced
        /// ChangeAutoLockTimer, so a burst of changes stores only the last one.
        /// </summary>
        public int AutoLockValue
        {
            get => autoLockValue;
            set
            {
                Set(ref autoLockValue, value);
                if (!onLoginInitialization)
                {
                    ChangeAutoLockTimer(autoLockValue);
                }
            }
        }

        private bool isDarkThemeOn;
        /// <summary>
        /// Only holds the bound flag; the theme itself is applied and saved by DarkThemeCommand.
        /// </summary>
        public bool IsDarkThemeOn
        {
            get => isDarkThemeOn;
            set
            {
                Set(ref isDarkThemeOn, value);
            }
        }

        private bool isPremium;
        public bool IsPremium
        {
            get => isPremium;
            set
            {
                Set(ref isPremium, value);
            }
        }

        private string appVersion;
        public string AppVersion
        {
            get => appVersion;
            set
            {
                Set(ref appVersion, value);
            }
        }

        private string userEmail;
        public string UserEmail
        {
            get => userEmail;
            set
            {
                Set(ref userEmail, value);
            }
        }

        private int totalDevicesAmount;
        public int TotalDevicesAmount
        {
            get => totalDevicesAmount;
            set
            {
                Set(ref totalDevicesAmount, value);
            }
        }

        private int loginDeviceNumber;
        public int LoginDeviceNumber
        {
            get => loginDeviceNumber;
            set
            {
                Set(ref loginDeviceNumber, value);
            }
        }

        private int userDevicesLimit;
        public int UserDevicesLimit
        {
            get => userDevicesLimit;
            set
            {
                Set(ref userDevicesLimit, value);
            }
        }

        /// <summary>
        /// Filled by GetUserDevicesStatus with either a count, an exceeded-limit title or an
        /// unlimited label.
        /// </summary>
        private string userDevicesString;
        public string UserDevicesString
        {
            get => userDevicesString;
            set
            {
                Set(ref userDevicesString, value);
            }
        }

        /// <summary>
        /// Filled by GetSubscriptionStatus from the current subscription type.
        /// </summary>
        private string userSubscrioption;
        public string UserSubscrioption
        {
            get => userSubscrioption;
            set
            {
                Set(ref userSubscrioption, value);
            }
        }

        /// <summary>
        /// Only OnLogin writes this, and always to false.
        /// </summary>
        private bool isGuest;
        public bool IsGuest
        {
            get => isGuest;
            set
            {
                Set(ref isGuest, value);
            }
        }


        /// <summary>
        /// A null value means nothing to show; the problem-list methods set it to null on failure
        /// or when the merged dark-web list is empty.
        /// </summary>
        private ObservableCollection<InternalNavigationItem> itemsSource;
        public ObservableCollection<InternalNavigationItem> ItemsSource
        {
            get => itemsSource;
            set
            {
                Set(ref itemsSource, value);
            }
        }

        /// <summary>
        /// Obtained once in the constructor; every problem list, the excellent records and expiry
        /// regeneration are read from this instance.
        /// </summary>
        private DashBoardService dashBoard;
        /// <summary>
        /// Number of ChangeAutoLockTimer calls still waiting; only the call that brings it back to
        /// zero persists its value.
        /// </summary>
        private int autoLockDebounce = 0;

        /// <summary>
        /// Wires services, reads the stored theme, subscribes to app messages and shell navigation,
        /// computes the version text and finally fetches the dashboard that the problem-list
        /// methods depend on.
        /// </summary>
        public SelectedProblemsViewModel(
            IThemeService themeService, 
            GalaSoft.MvvmLight.Messaging.IMessenger messenger, 
            AccountService accountService,
            ISettings settings,
            ITrialService trialService,
            IMailingService mailingService,
            IOnBoardingService onBoardingService,
            IShellNavigationService shellNavigationService,
            IManageFamilyService manageFamilyService,
            IVaultsService vaultsService,
            IExternalNavigationService externalNavigationService,
            IUpdateService updateService)
        {
            this.vaultsService = vaultsService;
            this.themeService = themeService;
            this.accountService = accountService;
            this.settings = settings;
            this.externalNavigationService = externalNavigationService;
            this.trialService = trialService;
            this.mailingService = mailingService;
            OnBoardingService = onBoardingService;
            // The stored int is compared with Theme.Dark, so any other stored value, or a default
            // 0 that differs from Dark, leaves the switch off.
            IsDarkThemeOn = settings.Get<int>("Theme") == (int)Theme.Dark;
            this.messenger = messenger;
            this.updateService = updateService;
            this.manageFamilyService = manageFamilyService;
            this.messenger.Subscribe(AppMessages.Login, this, OnLogin);
            this.messenger.Subscribe(AppMessages.AccountStatusChanged, this, OnAccountStatusChanged);
            this.messenger.Subscribe(AppMessages.OnBoardingFinished, this, AddOnBoardingItem);
            this.messenger.Subscribe(AppMessages.FamilyInitialized, this, OnFamilyAdded);
            // Initialization and addition of a family share one handler, so both paths refresh
            // status and ensure the manage-family item exists.
            this.messenger.Subscribe(AppMessages.FamilyAdded, this, OnFamilyAdded);
            this.messenger.Subscribe(AppMessages.FamilyLeaved, this, OnFamilyLeaved);

            // Any shell part change goes through this handler, which restores recovery attempts on
            // entering the External part.
            shellNavigationService.PartChanged += ShellNavigationService_PartChanged;
            InitializeAppVersion();

            this.dashBoard = DashBoardService.GetDashBoard();
        }

        /// <summary>
        /// Maps a problem type to the dashboard's record ids, asks the vaults service for matching
        /// items and replaces ItemsSource with a new collection. Unknown types leave the list
        /// unchanged, and any exception clears it. Unlike InitItemsSource, RevealAll is recomputed
        /// from the current dashboard and DarkWebMonitor tags items before its null checks.
        /// </summary>
        public void ReInitializeCollection(ProblemType problemType)
        {
            try
            {
                switch (problemType)
                {
                    case ProblemType.WeakProblem:
                        // The dictionary keys are the record ids; if GetProblemsByType returns
                        // null, the ObservableCollection constructor throws ArgumentNullException,
                        // which the catch turns into a null ItemsSource.
                        var weakCollection = vaultsService.GetProblemsByType(dashBoard.WeakProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(weakCollection);
                        break;

                    case ProblemType.ReusedProblem:
                        var reusedCollection = vaultsService.GetProblemsByType(dashBoard.ReusedProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(reusedCollection);
                        break;

                    case ProblemType.VulnerableProblem:
                        var vulnerableCollection = vaultsService.GetProblemsByType(dashBoard.VulnerableProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(vulnerableCollection);
                        break;

                    case ProblemType.ExpiringProblem:
                        var expiredCollection = vaultsService.GetProblemsByType(dashBoard.ExpiringProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(expiredCollection);
                        break;

                    case ProblemType.CompromisedProblem:
                        var compromisedCollection = vaultsService.GetProblemsByType(dashBoard.CompromisedProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(compromisedCollection);
                        break;

                    case ProblemType.RevealAll:
                        // Looks up reused problems by the password of the static problemForShow
                        // record, so the result reflects the dashboard's current state rather than
                        // a saved id list.
                        var reusedProblemsList = dashBoard.GetReusedProblemsByPassword(AppServices.DashBoard.Problems.ReusedPasswordProblem.problemForShow.thisRecord.password);

                        // No reused problems for that password means nothing to reveal, so the
                        // list is cleared instead of shown empty.
                        if (reusedProblemsList == null || reusedProblemsList.Count == 0)
                        {
                            ItemsSource = null;
                            break;
                        }

                        // Only the first match is used; if it is not a ReusedPasswordProblem the
                        // cast yields null, the next line throws and the catch clears ItemsSource.
                        var revealProblem = reusedProblemsList[0] as AppServices.DashBoard.Problems.ReusedPasswordProblem;

                        // The other records sharing the password come first and this record is
                        // appended last, e.g. others A and B with this record C give ids [A, B,
                        // C].
                        var ids = revealProblem.anotherRecords.Select(i => i.record.RecordUUID).ToList();
                        ids.Add(revealProblem.thisRecord.record.RecordUUID);

                        var revealedCollection = vaultsService.GetProblemsByType(ids);

                        ItemsSource = new ObservableCollection<InternalNavigationItem>(revealedCollection);

                        break;

                    // Merges compromised, vulnerable and expiring items in that order, giving each
                    // a localized ProblemGroup title so the view can group them; a null result
                    // from any lookup is skipped.
                    case ProblemType.DarkWebMonitor:
                        var darkWebMonitorItems = new List<InternalNavigationItem>();

                        var compromisedPasswordCollection = vaultsService.GetProblemsByType(dashBoard.CompromisedProblems.Keys.ToList());
                        // The null-conditional ForEach skips tagging when the lookup returned
                        // null, and the AddRange checks below skip it the same way.
                        compromisedPasswordCollection?.ForEach(i => i.ProblemGroup = StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNT_TITLE"));

                        var weakPasswordCollecton = vaultsService.GetProblemsByType(dashBoard.VulnerableProblems.Keys.ToList());
                        weakPasswordCollecton?.ForEach(i => i.ProblemGroup = StringExtensions.GetLocalizedString("VULNERABLE_PASSWORD_TITLE"));

                        var expiredPasswordCollection = vaultsService.GetProblemsByType(dashBoard.ExpiringProblems.Keys.ToList());
                        expiredPasswordCollection?.ForEach(i => i.ProblemGroup = StringExtensions.GetLocalizedString("SECURITY_DASHBOARD_EXPIRING")); 

                        if (compromisedPasswordCollection != null) 
                        { 
                            darkWebMonitorItems.AddRange(compromisedPasswordCollection); 
                        }
                        if (weakPasswordCollecton != null) 
                        { 
                            darkWebMonitorItems.AddRange(weakPasswordCollecton); 
                        }
                        if (expiredPasswordCollection != null) 
                        { 
                            darkWebMonitorItems.AddRange(expiredPasswordCollection); 
                        }

                        // For example, when all three lookups return null or empty lists the count
                        // is 0 and ItemsSource becomes null rather than an empty collection.
                        if (darkWebMonitorItems.Count == 0)
                        {
                            ItemsSource = null;
                        }
                        else
                        {
                            ItemsSource = new ObservableCollection<InternalNavigationItem>(darkWebMonitorItems);
                        }

                        break;

                    case ProblemType.Excellent:
                        // ExcellentRecords is enumerated directly rather than through Keys, so it
                        // is already a sequence of record ids.
                        var excellentCollection = vaultsService.GetProblemsByType(dashBoard.ExcellentRecords.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(excellentCollection);
                        break;

                    // Other problem types keep whatever ItemsSource already holds.
                    default:
                        break;
                }
            }
            catch
            {
                // Any failure while building the list leaves the view with nothing to show rather
                // than with a partial list.
                ItemsSource = null;
            }
        }

        /// <summary>
        /// Stores both numbers as one string joined by '%', e.g. 3 and 2 become "3%2", then
        /// regenerates the expired-password data so the expiring lists use the new period.
        /// </summary>
        public void SavePeriod(int every, int frequency)
        {
            settings.Set("period", every.ToString() + "%" + frequency.ToString());
            dashBoard.RegenerateExpiredPasswords();
        }

        /// <summary>
        /// Returns the raw string in the same '%'-joined form that SavePeriod wrote.
        /// </summary>
        public String GetPeriod()
        {
            return settings.Get<string>("period");
        }

        /// <summary>
        /// Moves the selection back to the first item and starts an account-status refresh without
        /// awaiting it; an exception from an empty list or an unset NavigationView ends in the
        /// empty catch.
        /// </summary>
        private void OnFamilyLeaved()
        {
            try
            {
                NavigationView.SelectedItem = itemsSource[0];
                _ = accountService.UpdateAccountStatusAsync();
            }
            catch (Exception)
            {
                
            }
        }

        /// <summary>
        /// Waits for the refreshed account status, then adds a manage-family item if the list is
        /// non-empty and has no item whose title equals the localized MANAGE_FAMILY text, which
        /// keeps a second message from adding a duplicate.
        /// </summary>
        private async void OnFamilyAdded()
        {
            try
            {
                await accountService.UpdateAccountStatusAsync();
                if (ItemsSource != null && ItemsSource.Count > 0)
                {
                    if (ItemsSource.Any(i => i.Title == StringExtensions.GetLocalizedString("MANAGE_FAMILY")) == false)
                    {
                        var managePannel = new InternalNavigationFamilyItem
                        {
                            Title = StringExtensions.GetLocalizedString("MANAGE_FAMILY"),
                            Subtitle = "",
                            IconSource = IconsHelper.GetDrawingImage("FamilyItemIcon"),
                            ManageFamily = new FamilyModel()
                        };
                        // Inserted just before the last item, e.g. with 5 items it goes to index 4
                        // and the former last item moves to index 5.
                        ItemsSource.Insert(ItemsSource.Count - 1, managePannel);
                        // The view model is attached after insertion and receives the item itself
                        // together with its FamilyModel.
                        managePannel.ViewModel = new ManageFamilyViewModel(managePannel, null, managePannel.ManageFamily, manageFamilyService, messenger);
                    }
                }
            }
            catch (Exception e)
            {
                var url = "https://api.vault-service.example/api/v1/teams/status";
                if (e.InnerException?.Message?.EndsWith(url) == true){ }
            }
        }

        /// <summary>
        /// Only a switch into the External part restores the recovery attempts to 5; every other
        /// transition keeps the current count.
        /// </summary>
        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            if (curPart == ShellNavigationPart.External)
                this.tryEnterMasterPassForShowRecoveryCount = 5;
        }

        /// <summary>
        /// Builds ItemsSource with the same type-to-ids mapping as ReInitializeCollection, with the
        /// same empty, null and exception handling; it differs in the RevealAll and DarkWebMonitor
        /// cases.
        /// </summary>
        public void InitItemsSource(ProblemType problemType)
        {
            try
            {
                switch (problemType)
                {
                    case ProblemType.WeakProblem:
                        var weakCollection = vaultsService.GetProblemsByType(dashBoard.WeakProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(weakCollection);
                        break;

                    case ProblemType.ReusedProblem:
                        var reusedCollection = vaultsService.GetProblemsByType(dashBoard.ReusedProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(reusedCollection);
                        break;

                    case ProblemType.VulnerableProblem:
                        var vulnerableCollection = vaultsService.GetProblemsByType(dashBoard.VulnerableProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(vulnerableCollection);
                        break;

                    case ProblemType.ExpiringProblem:
                        var expiredCollection = vaultsService.GetProblemsByType(dashBoard.ExpiringProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(expiredCollection);
                        break;

                    case ProblemType.CompromisedProblem:
                        var compromisedCollection = vaultsService.GetProblemsByType(dashBoard.CompromisedProblems.Keys.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(compromisedCollection);
                        break;

                    case ProblemType.RevealAll:
                        // Uses the static anotherRecordsForShow id list as it stands, without
                        // looking up reused problems again.
                        var revealedCollection = vaultsService.GetProblemsByType(AppServices.DashBoard.Problems.ReusedPasswordProblem.anotherRecordsForShow);
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(revealedCollection);
                        break;

                    case ProblemType.DarkWebMonitor:
                        var darkWebMonitorItems = new List<InternalNavigationItem>();

                        var compromisedPasswordCollection = vaultsService.GetProblemsByType(dashBoard.CompromisedProblems.Keys.ToList());
                        var weakPasswordCollecton = vaultsService.GetProblemsByType(dashBoard.VulnerableProblems.Keys.ToList()); 
                        var expiredPasswordCollection = vaultsService.GetProblemsByType(dashBoard.ExpiringProblems.Keys.ToList());

                        // Here tagging happens inside the null checks, so each non-null collection
                        // is labelled and appended in one step.
                        if (compromisedPasswordCollection != null)
                        {
                            compromisedPasswordCollection.ForEach(i => i.ProblemGroup = StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNT_TITLE"));
                            darkWebMonitorItems.AddRange(compromisedPasswordCollection);
                        }

                        if (weakPasswordCollecton != null)
                        {
                            weakPasswordCollecton.ForEach(i => i.ProblemGroup = StringExtensions.GetLocalizedString("VULNERABLE_PASSWORD_TITLE"));
                            darkWebMonitorItems.AddRange(weakPasswordCollecton);
                        }

                        if (expiredPasswordCollection != null)
                        {
                            expiredPasswordCollection.ForEach(i => i.ProblemGroup = StringExtensions.GetLocalizedString("SECURITY_DASHBOARD_EXPIRING"));
                            darkWebMonitorItems.AddRange(expiredPasswordCollection);
                        }

                        if (darkWebMonitorItems.Count == 0)
                        {
                            ItemsSource = null;
                        }
                        else
                        {
                            ItemsSource = new ObservableCollection<InternalNavigationItem>(darkWebMonitorItems);
                        }

                        break;

                    case ProblemType.Excellent:
                        var excellentCollection = vaultsService.GetProblemsByType(dashBoard.ExcellentRecords.ToList());
                        ItemsSource = new ObservableCollection<InternalNavigationItem>(excellentCollection);
                        break;

                    default:
                        break;
                }
            }
            catch
            {
                ItemsSource = null;
            }

        }
        /// <summary>
        /// Delegates to the onboarding service and completes when its RepeatOnBoarding task
        /// completes.
        /// </summary>
        public async Task StartOnBoardingAgain()
        {
            await OnBoardingService.RepeatOnBoarding();
        }

        /// <summary>
        /// The flag stops the AutoLockValue setter from starting a debounced write of the value
        /// just read from "lockTime".
        /// </summary>
        public void UpdateAutoLockValue()
        {
            this.onLoginInitialization = true;
            AutoLockValue = settings.Get<int>("lockTime");
            this.onLoginInitialization = false;
        }

        /// <summary>
        /// Inserts the onboarding entry at index 2 and does nothing while ItemsSource is null;
        /// Insert needs at least two existing items.
        /// </summary>
        private void AddOnBoardingItem()
        {
            ItemsSource?.Insert(2, new InternalNavigationItem
            {
                Title = StringExtensions.GetLocalizedString("SETTINGS_ONBOARDING_TITLE"),
                IconSource = IconsHelper.GetDrawingImage("SettingsOnBoardingItemIcon"),
            });
        }

        /// <summary>
        /// A missing AccountStatus counts as not premium; the subscription and device labels are
        /// then rebuilt from the account service.
        /// </summary>
        private void OnAccountStatusChanged()
        {
            IsPremium = accountService.AccountStatus?.IsPaidUser ?? false;
            GetSubscriptionStatus();
            GetUserDevicesStatus();
        }

        /// <summary>
        /// Loads the stored lock settings under the initialization flag so the setters neither
        /// persist them again nor broadcast change messages.
        /// </summary>
        private void OnLogin ()
        {
            this.onLoginInitialization = true;
            IsBlockChecked = settings.Get<bool>("lockState");
            IsBlockOnSleepChecked = settings.Get<bool>("lockOnSleep");
            AutoLockValue = settings.Get<int>("lockTime");
            UserEmail = accountService.Login;
            IsGuest = false;
            this.onLoginInitialization = false;
        }

        /// <summary>
        /// Debounces changes: each call increments the counter, waits one second and decrements it,
        /// and only the call that reaches zero saves. For example, values 5, 10 and 15 set at 0,
        /// 0.3 and 0.6 seconds raise the counter to 3; the decrements at 1.0 and 1.3 seconds leave
        /// 2 and 1 and return, and at 1.6 seconds it reaches 0, so 15 is stored and LockTimeChanged
        /// is sent once.
        /// </summary>
        private async Task ChangeAutoLockTimer(int newValue)
        {
            this.autoLockDebounce++;
            await Task.Delay(1000);
            if (--this.autoLockDebounce != 0)
                return;
            settings.Set("lockTime", newValue);
            messenger.SendEx(AppMessages.LockTimeChanged);
        }

        /// <summary>
        /// Combines the file major and minor parts with the product build part, dropping the build
        /// when it is 0, e.g. 2, 1, 0 gives "2.1" and 2, 1, 5 gives "2.1.5".
        /// </summary>
        private void InitializeAppVersion()
        {
            var info = updateService.AppVersion;
            if (info.ProductBuildPart == default)
            {
                this.AppVersion = $"{info.FileMajorPart}.{info.FileMinorPart}";
            }
            else
            {
                this.AppVersion = $"{info.FileMajorPart}.{info.FileMinorPart}.{info.ProductBuildPart}";
            }
        }
        public async Task SendSupportMail()
        {
            await this.mailingService.SendSupportMail();
        }
        /// <summary>
        /// Chooses the label from the current subscription type; any type other than Family,
        /// Personal or Business gets the product prefix followed by the localized free-plan title.
        /// </summary>
        public void GetSubscriptionStatus()
        {
            var info = accountService.SubscriptionStatusNumbers;
            var subType = accountService.CurrentUserSubscriptionType;
            var subString = "";
            if (subType == SubscriptionType.Family)
                subString = "Passwarden Family ";
            else if (subType == SubscriptionType.Personal)
                subString = "Passwarden Personal ";
            else if (subType == SubscriptionType.Business)
                subString = "Passwarden Business ";
            else
                subString = "Passwarden " + StringExtensions.GetLocalizedString("FREE_PLAN_TITLE");

            this.UserSubscrioption = subString;
        }

        /// <summary>
        /// Copies the device counts from the account service, then sets the label. With the default
        /// subscription type it shows a count while the total is within the limit and an exceeded
        /// title above it; any other type shows the localized unlimited text.
        /// </summary>
        public async void GetUserDevicesStatus()
        {
            UserDevicesLimit = accountService.FreeDevicesLimit;
            TotalDevicesAmount = accountService.TotalDevicesAmount;
            LoginDeviceNumber = accountService.LoginDeviceNumber;

            if (accountService.CurrentUserSubscriptionType == default)
            {
                if (TotalDevicesAmount <= UserDevicesLimit)
                {
                    // The comparison uses the account service's counts, but the text is built from
                    // the trial service's values, e.g. 3 and 5 give the argument "3/5".
                    UserDevicesString = StringExtensions.GetLocalizedStringWithArg("SETTINGS_DEVICES_COUNT", trialService.TotalDevicesAmount.ToString() + "/" + trialService.DevicesLimit.ToString());
                }
                if (TotalDevicesAmount > UserDevicesLimit)
                {
                    UserDevicesString = StringExtensions.GetLocalizedString("DEVICES_ALERT_EXCEEDED_TITLE");
                }
            }
            else if (accountService.CurrentUserSubscriptionType != default)
            {
                UserDevicesString = StringExtensions.GetLocalizedString("UNLIMITED");
            }
        }

        /// <summary>
        /// Intentionally empty here; ItemsSource is filled by InitItemsSource and
        /// ReInitializeCollection instead.
        /// </summary>
        public override void RetrieveCollection()
        {
        }

        /// <summary>
        /// Every read of the property creates a new RelayCommand, which opens the
        /// change-master-password dialog and waits for it to close.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ChangeMasterPassCommand
        {
            get {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    ChangeMasterPassDialog changeMasterPassDialog = new ChangeMasterPassDialog();
                    await changeMasterPassDialog.ShowAsync();
                }); 
            }
        }

        /// <summary>
        /// Opens the duress-password dialog; nothing here depends on its result.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand DuressOnCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    CreateDuressPassDialog createDuressPassDialog = new CreateDuressPassDialog();
                    await createDuressPassDialog.ShowAsync();
                });
            }
        }

        /// <summary>
        /// Passes the remaining attempts into the dialog and takes back its ResultObject as the new
        /// count; reaching 0 logs the user out.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand CreateRecoveryCommand
        {
            get {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    var recreateRecoveryDialog = new RecreateRecoveryDialog(this.tryEnterMasterPassForShowRecoveryCount);
                    await recreateRecoveryDialog.ShowAsync();
                    this.tryEnterMasterPassForShowRecoveryCount = recreateRecoveryDialog.ResultObject;
                    if (this.tryEnterMasterPassForShowRecoveryCount == 0)
                        await accountService.LogoutAsync();
                });
            }
        }

        /// <summary>
        /// Opens the import dialog and waits for it to close; nothing here reads its result.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ImportDialogCommand
        {
            get {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    ImportMasterDialog importMasterDialog = new ImportMasterDialog();
                    await importMasterDialog.ShowAsync();
                });
            }
        }

        /// <summary>
        /// Applies the theme matching the current IsDarkThemeOn value and saves it as an int under
        /// "Theme", the same key the constructor reads.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand DarkThemeCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(() =>
                {
                    themeService.Theme = IsDarkThemeOn ? Theme.Dark : Theme.Light;
                    settings.Set("Theme", (int)themeService.Theme);
                });
            }
        }

        /// <summary>
        /// Logs out only when the confirmation dialog returns a true result; a null result object
        /// or a false result keeps the session.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand LogoutCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    var modalDialog = new ModalDialog(StringExtensions.GetLocalizedString("LOG_OUT"), StringExtensions.GetLocalizedString("LOG_OUT_TEXT"), StringExtensions.GetLocalizedString("LOG_OUT"), false);
                    await modalDialog.ShowAsync();
                    if (modalDialog.ResultObject?.Result == true)
                        await accountService.LogoutAsync();
                });
            }
        }

        /// <summary>
        /// After confirmation, sets "WantToMigrate" to true before logging out, so the flag is
        /// already stored when the logout begins.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand StartNewAccountFromGuest
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    var modalDialog = new ModalDialog(StringExtensions.GetLocalizedString("PROCEED"), StringExtensions.GetLocalizedString("GUEST_MIGRATION_ALERT_TEXT"), StringExtensions.GetLocalizedString("PROCEED"), false);
                    await modalDialog.ShowAsync();
                    if (modalDialog.ResultObject?.Result == true)
                    {
                        settings.Set("WantToMigrate", true);
                        await accountService.LogoutAsync();
                    }
                });
            }
        }
    }
}
