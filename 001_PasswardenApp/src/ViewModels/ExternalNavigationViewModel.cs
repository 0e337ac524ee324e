using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using MahApps.Metro.Controls;
using Newtonsoft.Json.Linq;
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using Passwarden.App.Models;
using Passwarden.App.Styles;
using Passwarden.App.Views;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Passwarden.App.ViewModels
{
    public class ExternalNavigationViewModel : ViewModelBase
    {
        private GalaSoft.MvvmLight.Messaging.IMessenger messenger;
        ISimpleCategoryService simpleCategoryService;
        IExternalNavigationService externalNavigationService;

        IVaultsService vaultsService;
        ITrialService trialService;
        ICountersService countersService;
        RateUsService rateUsService;
        /// <summary>
        /// Resolved from SimpleIoc in the constructor rather than injected, so SyncService must be
        /// registered before this view model is built; ReGenerateVisibleVaults reads the names of
        /// its syncedTypes keys.
        /// </summary>
        SyncService syncService;
        /// <summary>
        /// The constructor sets this only while it is still null, so the first instance built stays
        /// published here even if the container builds another one later.
        /// </summary>
        public static ExternalNavigationViewModel viewModel = null;
        VaultViewModel vaultViewModel;

        /// <summary>
        /// Assigned by Initialize and set to null by OnDeactivationTimer. UpdateTrialBar and
        /// OnDeactivationTimer return early while it is null, but the item commands and
        /// TagsItem_SelectedTagChanged read it without a check.
        /// </summary>
        public HamburgerMenu hamburgerMenu;

        /// <summary>
        /// Resolved once for the type, when its static fields are initialized, so IThemeService
        /// must already be registered in SimpleIoc at that point; every light-theme branch below
        /// reads its Theme.
        /// </summary>
        private static IThemeService themeService = SimpleIoc.Default.GetInstance<IThemeService>();

        /// <summary>
        /// These are the menu's own collection objects, cast in Initialize; a menu collection of
        /// another type leaves them null. Clearing them in OnDeactivationTimer empties the menu
        /// itself.
        /// </summary>
        public HamburgerMenuItemCollection ItemsSource { get; private set; }
        /// <summary>
        /// Replaced by OnRefreshTagsFromPayload with a new collection on each rebuild, sorted by
        /// tag text, with one entry per distinct tag.
        /// </summary>
        public ObservableCollection<TagsModelRpc> TagItemsSource { get; private set; }
        public HamburgerMenuItemCollection OptionsItemsSource { get; private set; }

        /// <summary>
        /// Asks MetroLog's default log manager for a logger on every access instead of caching one.
        /// </summary>
        private MetroLog.ILogger Logger
        {
            get
            {
                return MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<ExternalNavigationViewModel>();
            }
        }

        /// <summary>
        /// Snapshot of the selection taken by OnDeactivationTimer and read by OnVaultsReinitialized
        /// to pick the vault to reselect. It stays null until the first teardown; OnKeychainChanged
        /// only edits it when it exists.
        /// </summary>
        ExternalReleasingContext externalReleasingContext;

        /// <summary>
        /// Both are replaced by InitializeVaultsListItem with the matching entries found in the
        /// menu's ItemsSource, which leaves them null when the menu has no such entry;
        /// OnDeactivationTimer also sets VaultsItem to null.
        /// </summary>
        public ExternalNavigationTagsListItem TagsItem { get; private set; } = new ExternalNavigationTagsListItem();
        public ExternalNavigationVaultsListItem VaultsItem { get; private set; } = new ExternalNavigationVaultsListItem();

        /// <summary>
        /// Read by VaultsItem_SelectedVaultChanged: while false, a vault selection also selects the
        /// vaults list in the menu and navigates the frame to the vault's page.
        /// OnVaultsReinitialized sets it to false before reselecting.
        /// </summary>
        bool preventNavigationOnVaultChanged;


        /// <summary>
        /// Icon and foreground of the "All items" vault entry; ToastNavigated and
        /// ChangeSelectedVaultByCode reset them to the "AllItemsVaultSideIcon" resource and white.
        /// </summary>
        DrawingImage allItemsIconSource;
        public DrawingImage AllItemsIconSource
        {
            get => allItemsIconSource;
            set => base.Set(ref allItemsIconSource, value);
        }

        Brush allItemsForeground;
        public Brush AllItemsForeground
        {
            get => allItemsForeground;
            set => base.Set(ref allItemsForeground, value);
        }

        object selectedItem;
        public object SelectedItem
        {
            get => selectedItem;
            set => base.Set(ref selectedItem, value);
        }

        object selectedOptionsItem;
        public object SelectedOptionsItem
        {
            get => selectedOptionsItem;
            set => base.Set(ref selectedOptionsItem, value);
        }

        bool isVaultsExpenderNotOpen;
        /// <summary>
        /// Reads back the negation of the stored field, so a caller that sets true reads false.
        /// SetVaults and ReGenerateVisibleVaults branch on the value they read: while it reads true
        /// they only move the default vault to the top, and while it reads false they also pull the
        /// selected vault up into view.
        /// </summary>
        public bool IsVaultsExpenderNotOpen
        {
            get => !isVaultsExpenderNotOpen;
            set => base.Set(ref isVaultsExpenderNotOpen, value);
        }

        bool isTagsExpenderNotOpen;
        /// <summary>
        /// Stored the same way as IsVaultsExpenderNotOpen: the getter returns the negation of the
        /// field.
        /// </summary>
        public bool IsTagsExpenderNotOpen
        {
            get => !isTagsExpenderNotOpen;
            set => base.Set(ref isTagsExpenderNotOpen, value);
        }

        object selectedTagItem;
        public object SelectedTagItem
        {
            get => selectedTagItem;
            set => base.Set(ref selectedTagItem, value);
        }

        public int SelectedTagIndex
        {
            get => selectedTagIndex;
            set => base.Set(ref selectedTagIndex, value);
        }

        bool isTagExpenderOpen;
        public bool IsTagExpenderOpen
        {
            get => isTagExpenderOpen;
            set => base.Set(ref isTagExpenderOpen, value);
        }

        bool revealShowMoreTagButton;
        public bool RevealShowMoreTagButton
        {
            get => revealShowMoreTagButton;
            set => base.Set(ref revealShowMoreTagButton, value);
        }

        /// <summary>
        /// Set by OnRefreshTagsFromPayload: true when the rebuilt tag list is empty, false
        /// otherwise. A refresh that finds no vaults leaves it as it was.
        /// </summary>
        public bool HideTagsList
        {
            get => hideTagsList;
            set => base.Set(ref hideTagsList, value);
        }

        /// <summary>
        /// OnDeactivationTimer sets this to 0 during teardown.
        /// </summary>
        public double TagsListHeight
        {
            get => tagsListHeight;
            set => base.Set(ref tagsListHeight, value);
        }

        bool revealShowMoreButton;
        /// <summary>
        /// Set by VisibleVaults_CollectionChanged when there are more than three vault entries, and
        /// IsCreatenMoreThanThree when there are more than two, only while a vault is selected.
        /// With exactly three entries IsCreatenMoreThanThree is true and this is false.
        /// </summary>
        public bool RevealShowMoreButton
        {
            get => revealShowMoreButton;
            set => base.Set(ref revealShowMoreButton, value);
        }


        bool isCreatenMoreThanThree;
        public bool IsCreatenMoreThanThree
        {
            get => isCreatenMoreThanThree;
            set => base.Set(ref isCreatenMoreThanThree, value);
        }

        bool isSelcectedPersonalVault;
        /// <summary>
        /// ChangeSelectedVaultByCode and both ChangeSelectedVaultExternal methods clear these.
        /// IsSelcectedAllItemsVault only becomes true when the all-vaults entry is chosen with tag
        /// false while some vault is already selected.
        /// </summary>
        public bool IsSelcectedPersonalVault
        {
            get => isSelcectedPersonalVault;
            set => base.Set(ref isSelcectedPersonalVault, value);
        }

        bool isSelcectedAllItemsVault;
        public bool IsSelcectedAllItemsVault
        {
            get => isSelcectedAllItemsVault;
            set => base.Set(ref isSelcectedAllItemsVault, value);
        }

        bool enabledMultiselection;
        public bool EnabledMultiselection
        {
            get => enabledMultiselection;
            set => base.Set(ref enabledMultiselection, value);
        }



        /// <summary>
        /// The device and plan properties from here to PremiumString copy values that
        /// UpdateTrialBar reads from trialService and AccountService; nothing in this class writes
        /// them back to those services.
        /// </summary>
        int devicesLimit;
        public int DevicesLimit
        {
            get => devicesLimit;
            set => base.Set(ref devicesLimit, value);
        }

        int loginDeviceNumber;
        public int LoginDeviceNumber
        {
            get => loginDeviceNumber;
            set => base.Set(ref loginDeviceNumber, value);
        }

        int totalDevicesAmount;
        public int TotalDevicesAmount
        {
            get => totalDevicesAmount;
            set => base.Set(ref totalDevicesAmount, value);
        }

        string devicesString;
        public string DevicesString
        {
            get => devicesString;
            set => base.Set(ref devicesString, value);
        }

        string descriptionString;
        public string DescriptionString
        {
            get => descriptionString;
            set => base.Set(ref descriptionString, value);
        }

        string planString;
        public string PlanString
        {
            get => planString;
            set => base.Set(ref planString, value);
        }

        ICommand trialCommand;
        public ICommand TrialCommand
        {
            get => trialCommand;
            set => base.Set(ref trialCommand, value);
        }


        bool isPremium;
        public bool IsPremium
        {
            get => isPremium;
            set => base.Set(ref isPremium, value);
        }

        bool isPaidGuest;
        public bool IsPaidGuest
        {
            get => isPaidGuest;
            set => base.Set(ref isPaidGuest, value);
        }

        bool isLimitDevicesExided;
        public bool IsLimitDevicesExided
        {
            get => isLimitDevicesExided;
            set => base.Set(ref isLimitDevicesExided, value);
        }

        bool isLimitEdge;
        public bool IsLimitEdge
        {
            get => isLimitEdge;
            set => base.Set(ref isLimitEdge, value);
        }

        string premiumString;
        public string PremiumString
        {
            get => premiumString;
            set => base.Set(ref premiumString, value);
        }

        /// <summary>
        /// Coalesces calls to VisibleVaults_CollectionChanged. Each call increments the counter,
        /// waits, then decrements it, and only the call that brings it back to 0 does the work. The
        /// plain ++ and -- only coalesce correctly when calls and their continuations share one
        /// thread, as they do when started on the UI thread.
        /// </summary>
        private int collectionChangedDebounce;
        /// <summary>
        /// Handshake between Initialize and OnVaultsInitializedInternal. In records that Initialize
        /// has run, and Set records that vault initialization has finished; whichever of the two
        /// sees both flags true clears them. Initialize replays the vault initialization only when
        /// Set is already true at the moment it runs.
        /// </summary>
        bool In;
        /// <summary>
        /// Because this field is named Set, the property setters in this class must call base.Set
        /// to reach ViewModelBase's Set method; an unqualified Set resolves to this field.
        /// </summary>
        bool Set;


        /// <summary>
        /// Same counting scheme as collectionChangedDebounce, with a 10 ms window for
        /// ReGenerateVisibleVaults.
        /// </summary>
        private int reGenerateVisibleVaultsDebounce;
        private int selectedTagIndex;
        private bool hideTagsList;
        private double tagsListHeight;
        private bool morethenfive;


        /// <summary>
        /// The last vault entry, other than the all-vaults entry, whose selection
        /// VaultsItem_SelectedVaultChanged fully handled; reselecting that same entry skips the
        /// current-vault update.
        /// </summary>
        ExternalNavigationItem prevVaultItemSelected;


        /// <summary>
        /// Only stores services and subscribes to messages. The menu collections do not exist until
        /// Initialize, so the handlers subscribed here can run before that call.
        /// </summary>
        public ExternalNavigationViewModel(IExternalNavigationService externalNavigationService,
            GalaSoft.MvvmLight.Messaging.IMessenger messenger, ISimpleCategoryService simpleCategoryService,
            IVaultsService vaultsService, ITrialService trialService, ICountersService countersService,
            RateUsService rateUsService)
        {
            this.externalNavigationService = externalNavigationService;
            this.simpleCategoryService = simpleCategoryService;
            this.vaultsService = vaultsService;
            this.trialService = trialService;
            this.countersService = countersService;
            this.rateUsService = rateUsService;
            this.messenger = messenger;
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            // The trial bar opens the trial page; its Skip comes back here through NavigateFromTrial.
            TrialCommand = new RelayCommand(() => SimpleIoc.Default.GetInstance<IShellNavigationService>().Navigate<TrialPageViewModel>());
            // Every handler runs on the UI thread, where SendEx delivers, because they change bound
            // collections and brushes.
            messenger.Subscribe(AppMessages.VaultsInitialized, this, OnVaultsInitialized, true);

            messenger.Subscribe(AppMessages.VaultsReinitialized, this, OnVaultsReinitialized, true);

            // String messages carry a vault UUID. VaultAdded and CloudVaultAdded both end in
            // OnCloudVaultAdded adding a menu entry, but only VaultAdded also selects the new
            // vault.
            messenger.Subscribe<AppMessages, string>(AppMessages.VaultAdded, this, OnVaultAdded, true);

            messenger.Subscribe<AppMessages, string>(AppMessages.CloudVaultAdded, this, OnCloudVaultAdded, true);

            messenger.Subscribe<AppMessages, string>(AppMessages.VaultSoftDeleted, this, OnVaultSoftDeleted, true);

            messenger.Subscribe<AppMessages, string>(AppMessages.VaultRestored, this, OnVaultRestored, true);

            messenger.Subscribe<AppMessages, string>(AppMessages.VaultEdited, this, OnVaultEdited, true);

            // Leaving a vault goes through the soft-delete handler, which moves the selection off
            // that vault and regenerates the list.
            messenger.Subscribe<AppMessages, string>(AppMessages.VaultLeaved, this, OnVaultSoftDeleted, true);

            messenger.Subscribe(AppMessages.ThemeChanged, this, OnThemeChanged, true);
            // Both account messages only rebuild the trial bar properties.
            messenger.Subscribe(AppMessages.AccountUpgraded, this, UpdateTrialBar, true);
            messenger.Subscribe(AppMessages.AccountStatusChanged, this, UpdateTrialBar, true);

            // Logging out and the deactivation timer both tear the menu state down through
            // OnDeactivationTimer.
            messenger.Subscribe(AppMessages.Logout, this, OnDeactivationTimer, true);

            messenger.Subscribe(AppMessages.AppDeactivatingTimer, this, OnDeactivationTimer, true);

            // Only adjusts the saved ExternalReleasingContext, so the next reinitialization starts
            // from the default vault.
            messenger.Subscribe<AppMessages, string>(AppMessages.CurrentKeyChainChanged, this, OnKeychainChanged, true);

            messenger.Subscribe(AppMessages.RefreshVisibleVaults, this, RefreshVisibleVauls, true);

            // Sent after a move, delete or restore and at the end of every GenerateRecordTypes: the
            // menu's tag list is rebuilt from the vaults already generated, without a sync that
            // would send this message again.
            messenger.Subscribe(AppMessages.OnRefreshTagsFromPayload, this, () => OnRefreshTagsFromPayload(null, false), true);

            if (ExternalNavigationViewModel.viewModel == null)
                ExternalNavigationViewModel.viewModel = this;
        }

        /// <summary>
        /// Moves the menu to the notifications option with no vault, tag or main item selected, and
        /// records the notification option as previosSelectedItem so that the next selection
        /// restyles it. First throws when OptionsItemsSource holds no notification entry, and
        /// nothing in this method catches that.
        /// </summary>
        public void ToastNavigated()
        {
            // OnVaultsReinitialized sets firstTime; the first restyle after it treats the first
            // vault entry as the previously selected entry, since no other entry has been recorded
            // yet.
            if (ExternalNavigationStyles.firstTime == true)
            {
                ExternalNavigationStyles.firstTime = false;
                previosSelectedItem = VaultsItem.Vaults[0];
            }

            if (themeService.Theme == AppServices.Theme.Light)
            {
                if (previosSelectedItem != null)
                {
                    previosSelectedItem.Foreground = Brushes.White;
                    // Each key ending in "Light" maps back to its plain key; for example
                    // "VaultSideIconLight" becomes "VaultSideIcon". Keys not listed keep their
                    // value.
                    switch (previosSelectedItem?.SideIconKey)
                    {
                        case "VaultSharedSideIconLight":
                            previosSelectedItem.SideIconKey = "VaultSharedSideIcon";
                            break;
                        case "VaultSideIconLight":
                            previosSelectedItem.SideIconKey = "VaultSideIcon";
                            break;
                        case "NotificationSideIconLight":
                            previosSelectedItem.SideIconKey = "NotificationSideIcon";
                            break;
                        case "SettingsSideIconLight":
                            previosSelectedItem.SideIconKey = "SettingsSideIcon";
                            break;
                        case "TrashSideIconLight":
                            previosSelectedItem.SideIconKey = "TrashSideIcon";
                            break;
                        case "DashboardSideIconLight":
                            previosSelectedItem.SideIconKey = "DashboardSideIcon";
                            break;
                    }
                }
            }
            previosSelectedItem = OptionsItemsSource.First(i => i is ExternalNavigationNotificationItem) as ExternalNavigationItem;
            SelectedItem = null;
            SelectedOptionsItem = null;
            VaultsItem.SelectedVault = null;
            IsSelcectedAllItemsVault = false;
            VaultsItem.SelectedVault = null;
            TagsItem.SelectedTag = null;
            AllItemsForeground = Brushes.White;
            AllItemsIconSource = Application.Current.Resources["AllItemsVaultSideIcon"] as DrawingImage;
            // Only in the light theme does the notification entry get the
            // "NotificationSideIconLight" key and the "#404465" brush that mark the selection.
            if (themeService.Theme == AppServices.Theme.Light)
            {
                previosSelectedItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                previosSelectedItem.SideIconKey = "NotificationSideIconLight";
            }
        }

        /// <summary>
        /// Handler for the RefreshVisibleVaults message; it goes through the debounced regeneration
        /// like every other caller.
        /// </summary>
        private async void RefreshVisibleVauls()
        {
            ReGenerateVisibleVaults(false);
        }

        /// <summary>
        /// Keeps the menu selection in step with the page the frame has just shown, whether the
        /// page was reached from the menu or from code. The page is first matched to a view model
        /// name; when none is found, simple category pages are matched by page reference. If
        /// nothing matches, the selection is left as it was.
        /// </summary>
        void ExternalNavigationService_Navigated(CustomNavigationArgs e)
        {
            string viewModelName = externalNavigationService.GetViewModelNameByPage(e.Content as UserControl);
            if (viewModelName != null)
            {
                foreach (var item in ItemsSource)
                {
                    // Entries whose Tag names a view model match by the text of that name, so when
                    // several entries share the same text the first one in the collection wins.
                    if (item is ExternalNavigationItem navItem && navItem.Tag != null && viewModelName == navItem.Tag.ToString())
                    {
                        SelectedItem = navItem;
                        hamburgerMenu.SelectedItem = SelectedItem;
                        // Always go out, there is at least one item with that key.
                        return;
                    }
                }

                foreach (var item in OptionsItemsSource)
                {
                    if (item is ExternalNavigationItem navItem && navItem.Tag != null && viewModelName == navItem.Tag.ToString())
                    {
                        // The entry titled "TrialItem" leaves the options list unselected while
                        // its page is shown.
                        if (navItem.Title == "TrialItem")
                            return;
                        SelectedItem = navItem;
                        hamburgerMenu.SelectedOptionsItem = SelectedItem;
                        // Always go out, there is at least one item with that key.
                        return;
                    }
                }
            }
            // All simple category pages are the same page with different data context, so the navigation key will be always page itself.
            else if (e.Content is SimpleCategoryPage)
            {
                // InitializeSimpleCategoryPages stores each category page instance in its entry's
                // Tag, so reference equality with the navigated page finds the entry.
                foreach (var item in ItemsSource)
                {
                    if (item is ExternalNavigationItem navItem && navItem.Tag == e.Content)
                    {
                        SelectedItem = navItem;
                        hamburgerMenu.SelectedItem = SelectedItem;
                        // Always go out, there is at least one item with that key.
                        return;
                    }
                }
            }
        }


        /// <summary>
        /// Opens the edit frame for a vault through EditVaultCommand, using the menu entry stored
        /// on the vault as SelfExternalItem; a null entry ends in the command's own catch.
        /// </summary>
        public async void StartEditExternalVault(Vault neededVarFromNotification)
        {
            EditVaultCommand.Execute(neededVarFromNotification.SelfExternalItem);
            var messenger = SimpleIoc.Default.GetInstance<GalaSoft.MvvmLight.Messaging.IMessenger>();
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();
        }

        /// <summary>
        /// Order matters: ItemsSource and OptionsItemsSource must be taken from the menu before
        /// OnThemeChanged and InitializeVaultsListItem enumerate them, and the counters service is
        /// handed those same collections.
        /// </summary>
        public void Initialize(HamburgerMenu hamburgerMenu, ContentControl externalNavigationContentControl)
        {
            this.externalNavigationService.Initialize(externalNavigationContentControl);

            this.hamburgerMenu = hamburgerMenu;

            ItemsSource = hamburgerMenu.ItemsSource as HamburgerMenuItemCollection;
            OptionsItemsSource = hamburgerMenu.OptionsItemsSource as HamburgerMenuItemCollection;

            OnThemeChanged();
            InitializeVaultsListItem();

            simpleCategoryService.Initialize();
            countersService.InitializeService(ItemsSource, OptionsItemsSource);
            SimpleIoc.Default.GetInstance<INotificationService>().ReinitList();
            
            // Vault initialization that finished before the menu existed is replayed now, without
            // forcing the default vault to be selected.
            if (this.Set)
            {
                OnVaultsInitializedInternal(false);
            }
            // With Set already true the pair is cleared here; otherwise In stays true until
            // OnVaultsInitializedInternal clears both.
            In = true;
            if (In == true && Set == true)
            {
                In = false;
                Set = false;
            }

            // The handler is attached to the collection instance present now. SetVaults and
            // ReGenerateVisibleVaults assign new collections later, which is why the regeneration
            // also calls VisibleVaults_CollectionChanged directly.
            VaultsItem.Vaults.CollectionChanged += VisibleVaults_CollectionChanged;
            // OnDeactivationTimer removes this handler, so each Initialize after a teardown
            // subscribes exactly once again.
            this.externalNavigationService.Navigated += ExternalNavigationService_Navigated;
        }
        private async void VisibleVaults_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            VisibleVaults_CollectionChanged();
        }
        /// <summary>
        /// Debounced by 50 ms: only the last call in a burst updates the show-more flags, and only
        /// while a vault is selected. Any exception is swallowed, including one thrown while
        /// sending the message.
        /// </summary>
        public async void VisibleVaults_CollectionChanged()
        {
            try
            {
                // Three calls made 20 ms apart raise the counter to 3. The first two wake to find
                // it at 2 and then 1 and return; the third brings it to 0 and runs.
                collectionChangedDebounce++;
                await Task.Delay(50);
                if (--collectionChangedDebounce != 0) return;


                if (VaultsItem.SelectedVault != null)
                {
                    if (VaultsItem.Vaults.Count > 2)
                    {
                        IsCreatenMoreThanThree = true;
                    }
                    else
                    {
                        IsCreatenMoreThanThree = false;
                    }

                    if (VaultsItem.Vaults.Count > 3)
                    {
                        RevealShowMoreButton = true;
                    }
                    else
                    {
                        RevealShowMoreButton = false;
                    }
                }


                // Sent whether or not a vault is selected, so the vault counters refresh after
                // every settled burst.
                messenger.SendEx(AppMessages.RefreshVaultsCounters);
            }
            catch (Exception e)
            {
            }
        }


        /// <summary>
        /// An exception escaping an async void method is rethrown on the synchronization context,
        /// so this catch keeps a failed initialization from reaching it; the default vault is
        /// forced as the selection.
        /// </summary>
        private async void OnVaultsInitialized()
        {
            try
            {
                await OnVaultsInitializedInternal();
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Rebuilds the menu after a teardown behind the blur overlay, then reselects the vault
        /// saved in externalReleasingContext. The finally refreshes tags with a cloud sync and
        /// queues a regeneration, and the light styling is applied last to whatever vault ends up
        /// selected.
        /// </summary>
        private async void OnVaultsReinitialized()
        {
            ExternalNavigationStyles.firstTime = true;
            IBlurRequestUIService blurService = SimpleIoc.Default.GetInstance<IBlurRequestUIService>();
            try
            {
                blurService.StartRequestUIUpdate("");
                // After a teardown both are null, so this polls every 150 ms until Initialize has
                // run again for the new menu.
                while (ItemsSource == null || VaultsItem == null)
                {
                    await Task.Delay(150);
                }

                preventNavigationOnVaultChanged = false;
                await OnVaultsInitializedInternal(false);
                try
                {
                    // An empty or null UUID selects the default vault, "all_vault" selects the
                    // all-vaults entry, and anything else selects the entry with that UUID. A null
                    // context or a UUID with no entry throws here and lands in the fallback below.
                    if (string.IsNullOrEmpty(externalReleasingContext.SelectedVaultUUID))
                    {
                        VaultsItem.SelectedVault = VaultsItem.Vaults.First(cur => cur.Vault?.IsDefault ?? false);
                    }
                    else if (externalReleasingContext.SelectedVaultUUID == "all_vault")
                    {
                        VaultsItem.SelectedVault = VaultsItem.Vaults.First(cur => cur.Vault?.IsAllVault ?? false);
                    }
                    else
                    {
                        VaultsItem.SelectedVault = VaultsItem.Vaults.First(cur => cur.Vault?.VaultUUID == externalReleasingContext.SelectedVaultUUID);
                    }
                }
                catch (Exception)
                {
                    // The fallback throws in turn when no default vault entry exists, and the
                    // outer catch then takes it.
                    VaultsItem.SelectedVault = VaultsItem.Vaults.First(cur => cur.Vault?.IsDefault ?? false);
                }


                await Task.Delay(350);
                SelectedItem = VaultsItem.SelectedVault;

                messenger.SendEx(AppMessages.ExternalReinitialized);
            }
            catch (Exception e)
            {
            }
            finally
            {
                try
                {
                    // Runs whether or not the reselection worked. The regeneration is only queued
                    // and runs after its own delay, and the selection is then set to the list's
                    // first entry, where SetVaults and the regeneration both place the default
                    // vault.
                    await OnRefreshTagsFromPayload(null);
                    ReGenerateVisibleVaults();
                    preventNavigationOnVaultChanged = false;
                    VaultsItem.SelectedVault = VaultsItem.Vaults.First();
                    blurService.EndRequestUIUpdate();
                }
                catch (Exception e)
                {
                    // The blur started above is ended on both paths, even when the refresh throws.
                    blurService.EndRequestUIUpdate();
                }
            }
            try
            {
                // Outside the finally's try: a null SelectedVault here only reaches the empty
                // catch.
                if (themeService.Theme == AppServices.Theme.Light)
                {
                    VaultsItem.SelectedVault.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                    switch (VaultsItem.SelectedVault.SideIconKey)
                    {
                        case "VaultSharedSideIcon":
                            VaultsItem.SelectedVault.SideIconKey = "VaultSharedSideIconLight";
                            break;
                        case "VaultSideIcon":
                            VaultsItem.SelectedVault.SideIconKey = "VaultSideIconLight";
                            break;
                    }
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Fills the vault entries, ties category entries to their pages, refreshes free-record
        /// data for trial accounts, rebuilds the trial bar, then completes the In/Set handshake and
        /// asks for the vaults list height to be measured. When forseSetSelectedDefault is true,
        /// SetVaults selects the first entry.
        /// </summary>
        private async Task OnVaultsInitializedInternal(bool forseSetSelectedDefault = true)
        {
            SetVaults(forseSetSelectedDefault);
            InitializeSimpleCategoryPages();
            if (trialService.IsTrialAccount)
            {
                await trialService.UpdateTrialFreeRecords();
            }
            UpdateTrialBar();
            this.Set = true;
            if (In == true && Set == true)
            {
                In = false;
                Set = false;
            }

            messenger.SendEx(AppMessages.MeasureVaultsListHeight);
        }

        /// <summary>
        /// Each menu entry, and each vault sub-entry of the vaults list, recomputes its side icon
        /// from the current theme through UpdateSideIconSource; options entries are refreshed the
        /// same way.
        /// </summary>
        private void OnThemeChanged()
        {
            foreach (var item in ItemsSource)
            {
                if (item is ExternalNavigationItem navItem)
                {
                    navItem.UpdateSideIconSource();
                    if (navItem is ExternalNavigationVaultsListItem vaultsNavItem && vaultsNavItem.Vaults != null)
                    {
                        foreach (var vaultItem in vaultsNavItem.Vaults)
                        {
                            vaultItem.UpdateSideIconSource();
                        }
                    }
                }
            }

            foreach (var item in OptionsItemsSource)
            {
                if (item is ExternalNavigationItem navItem)
                {
                    navItem.UpdateSideIconSource();
                }
            }
        }

        /// <summary>
        /// Gives each category entry, as its Tag, the simple category page whose
        /// SimpleCategoryViewModel has the same CategoryType, or null when no page matches.
        /// ExternalNavigationService_Navigated and TagsItem_SelectedTagChanged rely on this page
        /// reference.
        /// </summary>
        private void InitializeSimpleCategoryPages()
        {
            foreach (var item in ItemsSource)
            {
                if (item is ExternalNavigationCategoryItem externalItem)
                {
                    item.Tag = simpleCategoryService.SimpleCategoryPages
                        .Where(cur => (cur.DataContext as SimpleCategoryViewModel).CategoryType == externalItem.CategoryType)
                        .FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Fills the trial bar properties from trialService and AccountService. The values are also
        /// written to a local ExternalNavigationTrialItem that is not stored anywhere afterwards.
        /// </summary>
        private void UpdateTrialBar()
        {
            if (hamburgerMenu == null)
                return;
            var trialInformation = new ExternalNavigationTrialItem();
            if (trialInformation != null)
            {
                var accountService = SimpleIoc.Default.GetInstance<AccountService>();

                // With a limit of 3: 4 devices sets both IsLimitDevicesExided and IsLimitEdge; 3
                // sets only IsLimitEdge; 2 clears IsLimitEdge and leaves IsLimitDevicesExided as
                // it was.
                if (trialService.TotalDevicesAmount > trialService.DevicesLimit)
                {
                    trialInformation.IsLimitDevicesExided = true;
                    IsLimitDevicesExided = true;
                }

                if (trialService.TotalDevicesAmount >= trialService.DevicesLimit)
                {
                    trialInformation.IsLimitEdge = true;
                    IsLimitEdge = true;
                }
                else if (trialService.TotalDevicesAmount < trialService.DevicesLimit)
                {
                    trialInformation.IsLimitEdge = false;
                    IsLimitEdge = false;
                }

                // Free users get the device limit and login device number; any other subscription
                // type gets the login as PremiumString and the plan label as PlanString.
                if (accountService.CurrentUserSubscriptionType == AppServices.SubscriptionType.FreeUser)
                {
                    trialInformation.IsPremium = false;
                    trialInformation.DevicesLimit = trialService.DevicesLimit;
                    trialInformation.LoginDeviceNumber = trialService.LoginDeviceNumber;
                    IsPremium = false;
                    DevicesLimit = trialService.DevicesLimit;
                    LoginDeviceNumber = trialService.LoginDeviceNumber;
                }
                else
                {
                    trialInformation.IsPremium = true;
                    trialInformation.PremiumString = accountService.SubscriptionStatusNumbers;
                    // GetSubscriptionStatus returns an already completed task, so .Result returns
                    // at once without blocking the UI thread.
                    trialInformation.PlanString = GetSubscriptionStatus().Result;
                    IsPremium = true;
                    PremiumString = accountService.Login;
                    PlanString = GetSubscriptionStatus().Result;
                }

                // For a free user with a limit of 3: 2 devices gives the unlimited-devices string,
                // while 3 or 4 devices give the exceeded title. Paid users always get the
                // unlimited settings string.
                if (accountService.CurrentUserSubscriptionType == AppServices.SubscriptionType.FreeUser)
                {
                    if (trialService.TotalDevicesAmount < trialService.DevicesLimit)
                    {
                        trialInformation.DevicesString = "UNLIMITED_DEVICES_VAULT_SHARING".GetLocalizedString();
                        DevicesString = "UNLIMITED_DEVICES_VAULT_SHARING".GetLocalizedString();
                    }

                    if (trialService.TotalDevicesAmount == trialService.DevicesLimit)
                    {
                        trialInformation.DevicesString = "DEVICES_ALERT_EXCEEDED_TITLE".GetLocalizedString();
                        DevicesString = "DEVICES_ALERT_EXCEEDED_TITLE".GetLocalizedString();
                    }

                    if (trialService.TotalDevicesAmount >= trialService.DevicesLimit)
                    {
                        trialInformation.DevicesString = "DEVICES_ALERT_EXCEEDED_TITLE".GetLocalizedString();
                        DevicesString = "DEVICES_ALERT_EXCEEDED_TITLE".GetLocalizedString();
                        return;
                    }
                }
                else
                {
                    trialInformation.DevicesString = "SETTINGS_DEVICES_UNLIMITED".GetLocalizedString();
                    DevicesString = "SETTINGS_DEVICES_UNLIMITED".GetLocalizedString();
                }
            }
        }

        /// <summary>
        /// Maps Family, Personal and Business to fixed plan labels that each end in a space; any
        /// other subscription type gives an empty string.
        /// </summary>
        private Task<string> GetSubscriptionStatus()
        {
            var accountService = SimpleIoc.Default.GetInstance<AccountService>();
            string status = accountService.SubscriptionStatusNumbers;
            var type = accountService.CurrentUserSubscriptionType;
            string returnString = "";
            if (type == SubscriptionType.Family)
            {
                returnString = "Passwarden Family ";
            }
            else if (type == SubscriptionType.Personal)
            {
                returnString = "Passwarden Personal ";
            }
            else if (type == SubscriptionType.Business)
            {
                returnString = "Passwarden Business ";
            }
            return Task.FromResult(returnString);
        }

        /// <summary>
        /// Tears the menu state down on lock or logout: the selection is saved, vault entries are
        /// cleared, services are uninitialized, the menu's collections and selection are emptied,
        /// and every reference to the menu is dropped. It returns early while hamburgerMenu is
        /// null, so a second teardown does nothing, and any failure stops the teardown midway
        /// inside the empty catch.
        /// </summary>
        private void OnDeactivationTimer()
        {
            if (hamburgerMenu == null)
                return;
            try
            {
                // Only the main-menu selection is recorded; options selection is always saved as
                // not selected.
                externalReleasingContext = new ExternalReleasingContext()
                {
                    SelectedItemTitle = prevSelectedItem?.Title,
                    SelectedOptionsItemTitle = null,
                    IsOptionSelected = false,
                    IsVaultsSelected = prevSelectedItem is ExternalNavigationVaultsListItem
                };
                if (VaultsItem != null)
                {
                    // Vault entries are only cleared, and VaultsItem only dropped, when a vault is
                    // selected; with no selection, VaultsItem and its handler stay in place.
                    if (VaultsItem.SelectedVault != null)
                    {
                        // Stored from the entry's VaultUUIDBeforeReleased, the same property
                        // OnVaultSoftDeleted matches on.
                        externalReleasingContext.SelectedVaultUUID = VaultsItem.SelectedVault.VaultUUIDBeforeReleased;

                        // The all-vaults page loses its DataContext before the entries are
                        // cleared.
                        var allVaultsPage = VaultsItem.Vaults.FirstOrDefault(cur => cur.Vault?.IsAllVault ?? false)?.Tag as AllVaultsPage;
                        if (allVaultsPage != null)
                        {
                            allVaultsPage.DataContext = null;
                        }

                        if (VaultsItem.Vaults != null)
                        {
                            foreach (var vaultItem in VaultsItem.Vaults)
                            {
                                vaultItem.Clear();
                            }
                            VaultsItem.Vaults.Clear();
                        }
                        VaultsItem.SelectedVault = null;
                        VaultsItem.SelectedVaultChanged -= VaultsItem_SelectedVaultChanged;
                        VaultsItem = null;
                    }
                }

                countersService?.UnInitialize();


                simpleCategoryService?.UnInitialize();


                TagItemsSource?.Clear();
                TagsListHeight = 0;

                // These are the menu's own collections, so clearing them empties the menu;
                // Initialize later takes whatever collections the menu holds at that time.
                OptionsItemsSource?.Clear();
                ItemsSource?.Clear();

                hamburgerMenu.SelectedOptionsItem = null;
                hamburgerMenu.SelectedItem = null;
                // -1 leaves both menu lists with no selected index.
                hamburgerMenu.SelectedIndex = -1;
                hamburgerMenu.SelectedOptionsIndex = -1;
                SelectedItem = null;
                SelectedOptionsItem = null;
                hamburgerMenu = null;
                // Properties
                ItemsSource = null;
                OptionsItemsSource = null;
                prevSelectedItem = null;
                previosSelectedItem = null;
                prevSelectedOptionItem = null;

                externalNavigationService.Navigated -= ExternalNavigationService_Navigated;
                // The part's pages are dropped, and every Navigated handler with them: the pages
                // made anew and PurchasesViewModel subscribe again when the part is next entered.
                externalNavigationService.ClearExternalNavigationPages();
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// A null SelectedVaultUUID makes OnVaultsReinitialized select the default vault, with the
        /// vaults list marked as selected; with no saved context yet there is nothing to adjust.
        /// </summary>
        private void OnKeychainChanged(string obj)
        {
            if (externalReleasingContext != null)
            {
                externalReleasingContext.IsOptionSelected = false;
                externalReleasingContext.IsVaultsSelected = true;
                externalReleasingContext.SelectedVaultUUID = null;
            }
        }

        /// <summary>
        /// Locates the vaults and tags entries in the menu, gives them empty collections when they
        /// have none, and attaches their change handlers. Removing each handler before adding it
        /// keeps a single subscription when this runs again for the same entry, as it does on every
        /// Initialize and from SetVaults when VaultsItem is null.
        /// </summary>
        private void InitializeVaultsListItem()
        {
            VaultsItem = ItemsSource.FirstOrDefault(cur => cur is ExternalNavigationVaultsListItem) as ExternalNavigationVaultsListItem;
            if (VaultsItem != null)
            {
                if (VaultsItem.Vaults == null)
                {
                    VaultsItem.Vaults = new ObservableCollection<ExternalNavigationVaultItem>();
                }
                try
                {
                    VaultsItem.SelectedVaultChanged -= VaultsItem_SelectedVaultChanged;
                }
                catch
                {

                }
                VaultsItem.SelectedVaultChanged += VaultsItem_SelectedVaultChanged;

            }
            try
            {
                TagsItem = ItemsSource.FirstOrDefault(cur => cur is ExternalNavigationTagsListItem) as ExternalNavigationTagsListItem;
                if (TagsItem != null)
                {
                    if (TagsItem.Tags == null)
                    {
                        TagsItem.Tags = new ObservableCollection<ExternalNavigationTag>();
                    }
                    // TagsItem reports tag changes through its SelectedVaultChanged event.
                    TagsItem.SelectedVaultChanged -= TagsItem_SelectedTagChanged;
                    TagsItem.SelectedVaultChanged += TagsItem_SelectedTagChanged;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// A tag chosen in the menu's tag list shows the records that carry it on the "All items"
        /// category page (SimpleCategoryViewModel's tag search); a cleared tag gives that page back
        /// its whole list.
        /// </summary>
        private void TagsItem_SelectedTagChanged()
        {
            var tag = TagsItem.SelectedTag;
            var allItems = ItemsSource?.OfType<ExternalNavigationCategoryItem>().FirstOrDefault(cur => cur.CategoryType == CategoryType.AllItems);
            // Returns when there is no "All items" page with a SimpleCategoryViewModel, or when
            // the tag was cleared while that page was not in tag search, leaving nothing to undo.
            if (!(allItems?.Tag is SimpleCategoryPage page) || !(page.DataContext is SimpleCategoryViewModel list) || (tag == null && !list.IsTagSearch))
            {
                return;
            }
            // The list is cleared before the mode changes, so results from the previous mode are
            // not mixed in.
            list.ClearCollection();
            if (tag == null)
            {
                list.IsTagSearch = false;
            }
            else
            {
                list.OnTagSearchSelected(tag.Tag);
            }
            // A page that is not loaded is left with its cleared list.
            if (page.IsLoaded)
            {
                list.RetrieveCollection();
            }
            // Choosing a tag also selects the "All items" entry in the menu and runs
            // ItemInvokedCommand, which navigates the frame to that page.
            if (tag != null)
            {
                hamburgerMenu.SelectedItem = allItems;
                ItemInvokedCommand.Execute(null);
            }
        }

        /// <summary>
        /// Adds a menu entry for a vault known to vaultsService, given by UUID. First throws when
        /// the UUID is unknown, and nothing in this method catches that; a vault with no name is
        /// skipped. With more than one partner the entry gets the shared icon, so two partners give
        /// "VaultSharedSideIcon".
        /// </summary>
        private void OnCloudVaultAdded(string vaultUUID)
        {
            if (VaultsItem == null)
                return;
            Vault neededVar = vaultsService.Vaults.First(i => i.VaultUUID == vaultUUID);
            if (neededVar == null || string.IsNullOrEmpty(neededVar.RpcVault?.Name))
                return;
            DashBoardService.GetDashBoard().OnCloudVaultAdded(neededVar);
            var newExternalItem = new ExternalNavigationVaultItem()
            {
                Title = neededVar.Name,
                Tag = neededVar.VaultPage,
                SideIconKey = neededVar.RpcVault.Partners?.Length > 1 ? "VaultSharedSideIcon" : "VaultSideIcon",
                Vault = neededVar,
                IsEditable = true,
                ViewCommand = ViewVaultCommand,
                EditCommand = EditVaultCommand
            };
            neededVar.SelfExternalItem = newExternalItem;
            // Inserted before the last entry: with four entries the new one lands at index 3 and
            // the old last moves to 4. An empty list gives index -1, which Insert rejects. The
            // regeneration below sorts the entry into place.
            VaultsItem.Vaults.Insert(VaultsItem.Vaults.Count - 1, newExternalItem);
            ReGenerateVisibleVaults();
            
            messenger.SendEx(AppMessages.UpdateCounters);
        }

        /// <summary>
        /// Adds a newly created vault and selects it. An empty UUID is ignored, and any failure
        /// after the lookup is swallowed by the empty catch.
        /// </summary>
        private void OnVaultAdded(string vaultUUID)
        {
            if (string.IsNullOrEmpty(vaultUUID))
                return;
            Vault neededVar = vaultsService.Vaults.First(i => i.VaultUUID == vaultUUID);
            if (neededVar == null || string.IsNullOrEmpty(neededVar.RpcVault?.Name))
                return;
            try
            {
                OnCloudVaultAdded(vaultUUID);
                // In the light theme the current selection is put back to its plain key and white
                // first; with no selection the null reference reaches the empty catch, so the new
                // vault is added but not selected.
                if (themeService.Theme == AppServices.Theme.Light)
                {
                    VaultsItem.SelectedVault.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
                    switch (VaultsItem.SelectedVault.SideIconKey)
                    {
                        case "VaultSharedSideIconLight":
                            VaultsItem.SelectedVault.SideIconKey = "VaultSharedSideIcon";
                            break;
                        case "VaultSideIconLight":
                            VaultsItem.SelectedVault.SideIconKey = "VaultSideIcon";
                            break;
                        case "NotificationSideIconLight":
                            VaultsItem.SelectedVault.SideIconKey = "NotificationSideIcon";
                            break;
                        case "SettingsSideIconLight":
                            VaultsItem.SelectedVault.SideIconKey = "SettingsSideIcon";
                            break;
                        case "TrashSideIconLight":
                            VaultsItem.SelectedVault.SideIconKey = "TrashSideIcon";
                            break;
                        case "DashboardSideIconLight":
                            VaultsItem.SelectedVault.SideIconKey = "DashboardSideIcon";
                            break;
                    }
                }
                // With tag and onBoarding false, the all-items flags are cleared, SelectedItem
                // becomes the new entry and a regeneration is queued; the light styling is done
                // here instead of inside that call.
                ChangeSelectedVaultExternal(neededVar,false, false);
                previosSelectedItem = VaultsItem.SelectedVault;
                if (themeService.Theme == AppServices.Theme.Light)
                {
                    VaultsItem.SelectedVault.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                    switch (VaultsItem.SelectedVault.SideIconKey)
                    {
                        case "VaultSharedSideIcon":
                            VaultsItem.SelectedVault.SideIconKey = "VaultSharedSideIconLight";
                            break;
                        case "VaultSideIcon":
                            VaultsItem.SelectedVault.SideIconKey = "VaultSideIconLight";
                            break;
                    }
                }
            }
            catch (Exception exc)
            { }
        }

        /// <summary>
        /// Moves the selection off a trashed, deleted or left vault and regenerates the list, which
        /// then drops the vault once its Removed value is above 0.
        /// </summary>
        private void OnVaultSoftDeleted(string vaultUUID)
        {
            try
            {
                // First throws when no entry matches, and the outer catch returns; with VaultsItem
                // null the result is null and nothing happens. The finally sends both counter
                // messages on every one of these paths.
                var neededExternalVault = VaultsItem?.Vaults.First(cur => cur.VaultUUIDBeforeReleased == vaultUUID);
                if (neededExternalVault != null)
                {
                    // A trash made here or elsewhere turns the frame to the trash panel; a leave
                    // or a delete for good keeps it.
                    if (neededExternalVault.Vault?.RpcVault.Removed == 1)
                    {
                        neededExternalVault.Vault.SelfInternalItem.SetLazyFrameContent(GridType.Trash);
                    }
                    try
                    {
                        if (VaultsItem.Vaults.Count > 0)
                        {
                            if (themeService.Theme == AppServices.Theme.Light)
                            {
                                if (ExternalNavigationStyles.firstTime == true)
                                {
                                    ExternalNavigationStyles.firstTime = false;
                                    previosSelectedItem = VaultsItem.Vaults[0];
                                }

                                if (previosSelectedItem != null)
                                {
                                    previosSelectedItem.Foreground = Brushes.White;
                                    switch (previosSelectedItem?.SideIconKey)
                                    {
                                        case "VaultSharedSideIconLight":
                                            previosSelectedItem.SideIconKey = "VaultSharedSideIcon";
                                            break;
                                        case "VaultSideIconLight":
                                            previosSelectedItem.SideIconKey = "VaultSideIcon";
                                            break;
                                        case "NotificationSideIconLight":
                                            previosSelectedItem.SideIconKey = "NotificationSideIcon";
                                            break;
                                        case "SettingsSideIconLight":
                                            previosSelectedItem.SideIconKey = "SettingsSideIcon";
                                            break;
                                        case "TrashSideIconLight":
                                            previosSelectedItem.SideIconKey = "TrashSideIcon";
                                            break;
                                        case "DashboardSideIconLight":
                                            previosSelectedItem.SideIconKey = "DashboardSideIcon";
                                            break;
                                    }
                                }
                            }

                            // The topmost entry not marked removed takes the selection, which in
                            // the order SetVaults and the regeneration produce is the default
                            // vault when it is present.
                            VaultsItem.SelectedVault = VaultsItem.Vaults.First(i => i.Vault.RpcVault.Removed != 1);
                            previosSelectedItem = VaultsItem.SelectedVault;
                            if (themeService.Theme == AppServices.Theme.Light)
                            {
                                if (previosSelectedItem != null)
                                {
                                    previosSelectedItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                                    switch (previosSelectedItem?.SideIconKey)
                                    {
                                        case "VaultSharedSideIcon":
                                            previosSelectedItem.SideIconKey = "VaultSharedSideIconLight";
                                            break;
                                        case "VaultSideIcon":
                                            previosSelectedItem.SideIconKey = "VaultSideIconLight";
                                            break;
                                    }
                                }
                            }

                        }
                        // Regeneration drops entries whose Removed value is above 0, taking the
                        // trashed vault off the list.
                        ReGenerateVisibleVaults();
                    }
                    catch (Exception exc)
                    { }
                }
                return;
            }

            catch (Exception e)
            {
                return;
            }


            finally
            {
                messenger.SendEx(AppMessages.UpdateCategoryCounters);
                messenger.SendEx(AppMessages.RefreshVaultsCounters);
            }
        }

        /// <summary>
        /// Adds a menu entry for a restored vault, switches the vault's internal frame to the edit
        /// grid and tells the dashboard. An unknown UUID, or a teardown that left VaultsItem null,
        /// returns without changes.
        /// </summary>
        private void OnVaultRestored(string vaultUUID)
        {
            if (VaultsItem == null)
                return;
            var restoredVault = vaultsService.Vaults.FirstOrDefault(i => i.VaultUUID == vaultUUID);
            if (restoredVault == null)
                return;
            restoredVault.SelfInternalItem.SetLazyFrameContent(GridType.Edit);
            var newExternalVaultItem = new ExternalNavigationVaultItem()
            {
                Title = restoredVault.Name,
                Tag = restoredVault.VaultPage,
                SideIconKey = restoredVault.RpcVault.Partners?.Length > 1 ? "VaultSharedSideIcon" : "VaultSideIcon",
                Vault = restoredVault,
                IsEditable = true,
                ViewCommand = ViewVaultCommand,
                EditCommand = EditVaultCommand
            };
            // No regeneration is started here; the new entry keeps this position, just before the
            // last entry, until the list is next regenerated.
            VaultsItem.Vaults.Insert(VaultsItem.Vaults.Count - 1, newExternalVaultItem);

            var dashBoard = DashBoardService.GetDashBoard();
            // The dashboard update runs on the thread pool, so the message below does not wait for
            // it.
            Task.Run(() => { dashBoard.OnVaultRestored(restoredVault.RpcVault); });
            messenger.SendEx(AppMessages.MeasureVaultsListHeight);
            
        }

        /// <summary>
        /// Works on the currently selected vault entry: when that entry's vault has a name, its
        /// users are refreshed from the partners and its title is taken from the vault's name. The
        /// regeneration then re-sorts the list by the new title, and failures are logged at trace
        /// level.
        /// </summary>
        private void OnVaultEdited(string vaultUUID)
        {
            try
            {
                var neededExternalVault = VaultsItem.SelectedVault;
                if (!string.IsNullOrEmpty(neededExternalVault?.Vault?.RpcVault?.Name) || VaultsItem == null)
                {
                    if (neededExternalVault != null)
                    {
                        neededExternalVault.Vault?.UpdateUsersListFromPartners();
                        neededExternalVault.Title = neededExternalVault.Vault?.RpcVault?.Name;
                    }
                }
                ReGenerateVisibleVaults();
            }
            catch (Exception e)
            {
                Logger.Trace("OnVaultEdited(vaultUUID)\n" + LoggingSettings.GetLogFor(e.Message));
            }
        }

        /// <summary>
        /// Selects a vault by UUID from code and, when recordUUID is given, asks for that record. A
        /// vault with no menu entry is ignored, and failures are swallowed.
        /// </summary>
        public void ChangeSelectedVaultByCode(string vaultUUID, string recordUUID)
        {

            try
            {
                var neededExternalVault = VaultsItem?.Vaults.FirstOrDefault(cur => cur.Vault.VaultUUID == vaultUUID);
                // When the vault is already selected, only the record changes through the
                // ChangeRecord message and the selection is left alone.
                if (neededExternalVault == VaultsItem.SelectedVault && !string.IsNullOrEmpty(recordUUID))
                {
                    messenger.SendEx(AppMessages.ChangeRecord, recordUUID);
                    return;
                }

                if (neededExternalVault == null)
                {
                    return;
                }

                try
                {
                    IsSelcectedPersonalVault = false;
                    IsSelcectedAllItemsVault = false;
                    AllItemsForeground = Brushes.White;
                    AllItemsIconSource = Application.Current.Resources["AllItemsVaultSideIcon"] as DrawingImage;
                }
                catch (Exception e)
                {
                }

                // Only the vault and settings "Light" keys are mapped back here, unlike the other
                // restyle blocks.
                if (themeService.Theme == AppServices.Theme.Light)
                {
                    if (ExternalNavigationStyles.firstTime == true)
                    {
                        ExternalNavigationStyles.firstTime = false;

                        previosSelectedItem = VaultsItem.Vaults[0];
                    }
                    if (previosSelectedItem != null)
                    {
                        previosSelectedItem.Foreground = Brushes.White;
                        switch (previosSelectedItem?.SideIconKey)
                        {
                            case "VaultSharedSideIconLight":
                                previosSelectedItem.SideIconKey = "VaultSharedSideIcon";
                                break;
                            case "VaultSideIconLight":
                                previosSelectedItem.SideIconKey = "VaultSideIcon";
                                break;
                            case "SettingsSideIconLight":
                                previosSelectedItem.SideIconKey = "SettingsSideIcon";
                                break;
                        }
                    }
                }

                TagsItem.SelectedTag = null;
                VaultsItem.SelectedVault = neededExternalVault;
                previosSelectedItem = neededExternalVault;
                prevSelectedOptionItem = null;

                if (themeService.Theme == AppServices.Theme.Light)
                {
                    if (previosSelectedItem != null)
                    {
                        previosSelectedItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                        switch (previosSelectedItem?.SideIconKey)
                        {
                            case "VaultSharedSideIcon":
                                previosSelectedItem.SideIconKey = "VaultSharedSideIconLight";
                                break;
                            case "VaultSideIcon":
                                previosSelectedItem.SideIconKey = "VaultSideIconLight";
                                break;
                        }
                    }
                }
                // The record UUID is stored on the vault page's VaultViewModel as
                // onPageChangeSelectedItemUUID.
                if (!string.IsNullOrEmpty(recordUUID))
                {
                    (neededExternalVault.Vault.VaultPage.DataContext as VaultViewModel).onPageChangeSelectedItemUUID = recordUUID;
                }
                // Queued after the selection, so a selected vault further down a list of more than
                // three can be moved up to the third slot.
                ReGenerateVisibleVaults();
            }
            catch (Exception e)
            {

            }
        }


        /// <summary>
        /// Follows the same steps as ChangeSelectedVaultExternal, except that no regeneration is
        /// queued and a caught exception breaks into the debugger. Returns false only when no entry
        /// holds this Vault object, or VaultsItem is null; it still returns true after a caught
        /// exception.
        /// </summary>
        public bool ParticalChangeSelectedVaultExternal(Vault vaultToNavigate, bool tag = false, bool onBoarding = false)
        {
            try
            {
                var neededExternalVault = VaultsItem?
                    .Vaults.FirstOrDefault(cur => cur.Vault == vaultToNavigate);

                if (neededExternalVault == null)
                {
                    return false;
                }

                try
                {
                    // tag true selects the all-vaults entry without marking
                    // IsSelcectedAllItemsVault.
                    if (vaultToNavigate.IsAllVault && !tag)
                    {
                        if (VaultsItem.SelectedVault != null)
                        {
                            IsSelcectedPersonalVault = false;
                            IsSelcectedAllItemsVault = true;
                        }
                    }

                    else
                    {
                        IsSelcectedPersonalVault = false;
                        IsSelcectedAllItemsVault = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("ExternalNavigationViewModel ChangeSelectedVaultExternal excetpion\n" + LoggingSettings.GetLogFor(e));
                }

                // The single & evaluates both operands; the restyle only runs in the light theme
                // with onBoarding true, and previosSelectedItem is only replaced in that case.
                if (themeService.Theme == AppServices.Theme.Light & onBoarding == true)
                {
                    if (ExternalNavigationStyles.firstTime == true)
                    {
                        ExternalNavigationStyles.firstTime = false;
                        previosSelectedItem = VaultsItem.Vaults[0];
                    }

                    if (previosSelectedItem != null)
                    {
                        previosSelectedItem.Foreground = Brushes.White;
                        switch (previosSelectedItem?.SideIconKey)
                        {
                            case "VaultSharedSideIconLight":
                                previosSelectedItem.SideIconKey = "VaultSharedSideIcon";
                                break;
                            case "VaultSideIconLight":
                                previosSelectedItem.SideIconKey = "VaultSideIcon";
                                break;
                            case "NotificationSideIconLight":
                                previosSelectedItem.SideIconKey = "NotificationSideIcon";
                                break;
                            case "SettingsSideIconLight":
                                previosSelectedItem.SideIconKey = "SettingsSideIcon";
                                break;
                            case "TrashSideIconLight":
                                previosSelectedItem.SideIconKey = "TrashSideIcon";
                                break;
                            case "DashboardSideIconLight":
                                previosSelectedItem.SideIconKey = "DashboardSideIcon";
                                break;
                        }
                    }
                }

                VaultsItem.SelectedVault = neededExternalVault;
                if (onBoarding == true)
                {
                    previosSelectedItem = neededExternalVault;
                }

                SelectedOptionsItem = null;
                SelectedItem = neededExternalVault;

                if (themeService.Theme == AppServices.Theme.Light & onBoarding == true)
                {
                    if (previosSelectedItem != null)
                    {
                        previosSelectedItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                        switch (previosSelectedItem?.SideIconKey)
                        {
                            case "VaultSharedSideIcon":
                                previosSelectedItem.SideIconKey = "VaultSharedSideIconLight";
                                break;
                            case "VaultSideIcon":
                                previosSelectedItem.SideIconKey = "VaultSideIconLight";
                                break;
                        }
                    }
                }

                if (themeService.Theme == AppServices.Theme.Light)
                {
                    if ((SelectedOptionsItem as ExternalNavigationItem)?.SideIconKey == "SettingsSideIconLight")
                    {
                        (SelectedOptionsItem as ExternalNavigationItem).SideIconKey = "SettingsSideIcon";
                        (SelectedOptionsItem as ExternalNavigationItem).Foreground = Brushes.White;
                    }
                }

                SelectedOptionsItem = null;

            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
            }

            return true;
        }

        /// <summary>
        /// Selects the menu entry that holds this Vault object, points SelectedItem at it, clears
        /// the options selection and queues a regeneration. onBoarding true also moves the
        /// light-theme marking from previosSelectedItem to the new entry, and tag true skips the
        /// all-items flag. Returns false only when no entry matches, and still returns true after a
        /// swallowed exception.
        /// </summary>
        public bool ChangeSelectedVaultExternal(Vault vaultToNavigate, bool tag = false, bool onBoarding = false)
        {
            try
            {
                var neededExternalVault = VaultsItem?
                    .Vaults.FirstOrDefault(cur => cur.Vault == vaultToNavigate);

                if (neededExternalVault == null)
                {
                    return false;
                }

                try
                {
                    if (vaultToNavigate.IsAllVault && !tag)
                    {
                        if (VaultsItem.SelectedVault != null)
                        {
                            IsSelcectedPersonalVault = false;
                            IsSelcectedAllItemsVault = true;
                        }
                    }

                    else
                    {
                        IsSelcectedPersonalVault = false;
                        IsSelcectedAllItemsVault = false;
                    }
                }
                catch (Exception e)
                {
                    Logger.Info("ExternalNavigationViewModel ChangeSelectedVaultExternal excetpion\n" + LoggingSettings.GetLogFor(e));
                }

                // The first restyle after a reinitialization treats the first vault entry as the
                // previous one, as in the other restyle blocks.
                if (themeService.Theme == AppServices.Theme.Light & onBoarding == true)
                {
                    if (ExternalNavigationStyles.firstTime == true)
                    {
                        ExternalNavigationStyles.firstTime = false;
                        previosSelectedItem = VaultsItem.Vaults[0];
                    }

                    if (previosSelectedItem != null)
                    {
                        previosSelectedItem.Foreground = Brushes.White;
                        switch (previosSelectedItem?.SideIconKey)
                        {
                            case "VaultSharedSideIconLight":
                                previosSelectedItem.SideIconKey = "VaultSharedSideIcon";
                                break;
                            case "VaultSideIconLight":
                                previosSelectedItem.SideIconKey = "VaultSideIcon";
                                break;
                            case "NotificationSideIconLight":
                                previosSelectedItem.SideIconKey = "NotificationSideIcon";
                                break;
                            case "SettingsSideIconLight":
                                previosSelectedItem.SideIconKey = "SettingsSideIcon";
                                break;
                            case "TrashSideIconLight":
                                previosSelectedItem.SideIconKey = "TrashSideIcon";
                                break;
                            case "DashboardSideIconLight":
                                previosSelectedItem.SideIconKey = "DashboardSideIcon";
                                break;
                        }
                    }

                }

                VaultsItem.SelectedVault = neededExternalVault;
                if (onBoarding == true)
                {
                    previosSelectedItem = neededExternalVault;
                }

                SelectedOptionsItem = null;
                SelectedItem = neededExternalVault;

                if (themeService.Theme == AppServices.Theme.Light & onBoarding == true)
                {
                    if (previosSelectedItem != null)
                    {
                        previosSelectedItem.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                        switch (previosSelectedItem?.SideIconKey)
                        {
                            case "VaultSharedSideIcon":
                                previosSelectedItem.SideIconKey = "VaultSharedSideIconLight";
                                break;
                            case "VaultSideIcon":
                                previosSelectedItem.SideIconKey = "VaultSideIconLight";
                                break;
                        }
                    }
                }

                if (themeService.Theme == AppServices.Theme.Light)
                {
                    if ((SelectedOptionsItem as ExternalNavigationItem)?.SideIconKey == "SettingsSideIconLight")
                    {
                        (SelectedOptionsItem as ExternalNavigationItem).SideIconKey = "SettingsSideIcon";
                        (SelectedOptionsItem as ExternalNavigationItem).Foreground = Brushes.White;
                    }
                }

                SelectedOptionsItem = null;
                // Queued last, so the new selection is already set when the regeneration decides
                // whether to move it up into view.
                ReGenerateVisibleVaults();

            }
            catch (Exception e)
            {

            }

            return true;
        }

        /// <summary>
        /// Debounced by 10 ms. Rebuilds VaultsItem.Vaults as a new collection: names and removed
        /// flags are refreshed, entries with no vault, the all-vaults entry and removed vaults are
        /// dropped, the rest are sorted by title with the default vault first, and a selected vault
        /// lower down may be moved up. The refresh parameter does not change these steps.
        /// </summary>
        public async void ReGenerateVisibleVaults(bool refresh = false)
        {
            reGenerateVisibleVaultsDebounce++;
            await Task.Delay(10);
            if (--reGenerateVisibleVaultsDebounce != 0) return;

            try
            {
                // The return for an empty list still runs the finally, so counters and height are
                // refreshed anyway.
                ObservableCollection<ExternalNavigationVaultItem> orderedVaults = new ObservableCollection<ExternalNavigationVaultItem>(VaultsItem.Vaults.OrderBy(i => i.Title));
                if (VaultsItem.Vaults.Count() == 0)
                    return;
                var accountService = SimpleIoc.Default.GetInstance<AccountService>();
                // Removed values come from the vaults stored for the current login; a stored vault
                // with no menu entry makes First throw, and the per-item catch skips it.
                var local_list = SimpleIoc.Default.GetInstance<StorageService>().LoadVaultsForUser(accountService.Login);
                for (int index = 0; index < local_list.Length; index++)
                {
                    RpcVault item = local_list[index];
                    try
                    {
                        orderedVaults.First(i => i.Vault.VaultUUID == item.VaultUUID).Vault.RpcVault.Removed = item.Removed;
                    }
                    catch { }
                }
                // Names come from the vaults the sync service holds, so a renamed vault sorts by
                // its new name.
                foreach (RpcVault item in syncService.syncedTypes.Keys)
                {
                    try
                    {
                        orderedVaults.First(i => i.Vault.VaultUUID == item.VaultUUID).Vault.RpcVault.Name = item.Name;
                    }
                    catch (Exception exc)
                    { }
                }
                var tmpPrev = new ObservableCollection<ExternalNavigationVaultItem>(orderedVaults);
                // Walks backwards so that each RemoveAt only shifts entries already visited.
                for (int i = tmpPrev.Count() - 1; i >= 0; i--)
                {
                    if (tmpPrev[i].Vault == null)
                    {
                        tmpPrev.RemoveAt(i);
                    }
                    else if (tmpPrev[i].Vault.IsAllVault)
                    {
                        tmpPrev.RemoveAt(i);
                    }
                    else if (!tmpPrev[i].Vault.IsAllVault)
                    {
                        if (tmpPrev[i].Vault.RpcVault.Removed > 0)
                        {
                            tmpPrev.RemoveAt(i);
                        }
                    }
                    else
                    {
                        tmpPrev.RemoveAt(i);
                    }
                }


                var tmp1 = new ObservableCollection<ExternalNavigationVaultItem>(tmpPrev);
                // Example with more than three entries while the expander property reads false:
                // Default, Alpha, Beta, Delta and Gamma with Gamma selected sort to Alpha, Beta,
                // Default, Delta, Gamma; Default moves to 0, and Gamma, now at index 4, moves to
                // slot 2, giving Default, Alpha, Gamma, Beta, Delta.
                if (tmp1.Count() > 3)
                {
                    if (IsVaultsExpenderNotOpen)
                    {
                        var reordered22 = new ObservableCollection<ExternalNavigationVaultItem>(tmp1.OrderBy(i => i.Title));
                        // First throws when no default vault remains; the catch then leaves Vaults
                        // unchanged and the finally still runs.
                        int indexOfDefaultVault2 = reordered22.IndexOf(reordered22.First(t => t.Vault.IsDefault));
                        reordered22.Move(indexOfDefaultVault2, 0);

                        VaultsItem.Vaults = new ObservableCollection<ExternalNavigationVaultItem>(reordered22);
                    }
                    else
                    {
                        var orderedExpanded = new ObservableCollection<ExternalNavigationVaultItem>(tmp1.OrderBy(i => i.Title));
                        int indexOfDefaultVaultExpanded = orderedExpanded.IndexOf(orderedExpanded.First(t => t.Vault.IsDefault));
                        orderedExpanded.Move(indexOfDefaultVaultExpanded, 0);
                        try
                        {
                            // The selection is matched by title, so with duplicate titles the
                            // first match is moved; with no selection the First throws and the
                            // inner catch keeps the order.
                            int indexOfSelectedVaultExpanded = orderedExpanded.IndexOf(orderedExpanded.First(t => t.Title == VaultsItem?.SelectedVault?.Title));
                            if (indexOfSelectedVaultExpanded >= 3)
                            {
                                orderedExpanded.Move(indexOfSelectedVaultExpanded, 2);
                            }
                        }
                        catch (Exception e)
                        {

                        }
                        VaultsItem.Vaults = new ObservableCollection<ExternalNavigationVaultItem>(orderedExpanded);
                    }
                }
                else
                {
                    var reordered1 = new ObservableCollection<ExternalNavigationVaultItem>(tmp1.OrderBy(i => i.Title));
                    if (reordered1.Count > 0)
                    {

                        int indexOfDefaultVault1 = reordered1.IndexOf(reordered1.First(t => t.Vault.IsDefault));
                        reordered1.Move(indexOfDefaultVault1, 0);

                        VaultsItem.Vaults = new ObservableCollection<ExternalNavigationVaultItem>(reordered1);

                    }
                }
            }
            catch (Exception r)
            { }
            finally
            {
                // Called directly because the event handler is attached to an earlier collection
                // instance, not to the one just assigned.
                VisibleVaults_CollectionChanged();
                messenger.SendEx(AppMessages.MeasureVaultsListHeight);
                messenger.SendEx(AppMessages.RefreshVaultsCounters);
            }
        }

        /// <summary>
        /// Reacts to a new vault selection: navigates the frame to the vault's page, then updates
        /// the vault service's current vault and sends the matching message. A null selection, as
        /// left by teardown or ToastNavigated, is ignored.
        /// </summary>
        private void VaultsItem_SelectedVaultChanged()
        {
            try
            {
                if (VaultsItem?.SelectedVault == null)
                {
                    return;
                }

                if (!preventNavigationOnVaultChanged)
                {
                    if (SelectedItem != VaultsItem)
                    {
                        SelectedItem = VaultsItem;
                    }
                    if ((hamburgerMenu.SelectedItem as ExternalNavigationItem) != SelectedItem)
                    {
                      hamburgerMenu.SelectedItem = SelectedItem;
                    }
                    externalNavigationService.Navigate(VaultsItem?.SelectedVault?.Tag);
                }
                try
                {
                    // Reselecting the entry already handled returns here, so the current vault and
                    // messages are not sent twice; that entry is never the all-vaults entry, so
                    // its page check only runs for other entries.
                    if (VaultsItem?.SelectedVault == prevVaultItemSelected)
                    {
                        if (!((VaultsItem?.SelectedVault.Tag as AllVaultsPage)?.DataContext is AllTagsViewModel))
                        {
                            return;
                        }
                    }
                }
                catch (Exception e)
                {

                }
                if (VaultsItem.SelectedVault.Vault != null)
                {
                    // The all-vaults entry makes the first vault in the service current and raises
                    // AllVaultsSelected; any other entry makes its own vault current by UUID.
                    if (VaultsItem.SelectedVault.Vault.IsAllVault)
                    {
                        vaultsService.CurrentVault = vaultsService.Vaults[0];
                        messenger.SendEx(AppMessages.AllVaultsSelected);
                        vaultsService.IsAllVaultSelected = true;
                    }
                    else
                    {
                        vaultsService.CurrentVault = vaultsService.Vaults.Find(cur => cur.RpcVault.VaultUUID == VaultsItem.SelectedVault?.Vault.RpcVault.VaultUUID);
                        messenger.SendEx(AppMessages.CurrentVaultChanged);
                        // The page drops its tag search, so the menu lets go of the tag too and
                        // choosing it again searches anew.
                        TagsItem.SelectedTag = null;
                        vaultsService.IsAllVaultSelected = false;
                    }
                    // Only entries other than the all-vaults entry are recorded, so choosing the
                    // all-vaults entry again always runs the updates above.
                    if (!VaultsItem.SelectedVault.Vault.IsDefault || !VaultsItem.SelectedVault.Vault.IsAllVault)
                    {
                        if (!VaultsItem.SelectedVault.Vault.IsAllVault)
                        {
                            prevVaultItemSelected = VaultsItem.SelectedVault;
                        }
                    }
                }
            }
            catch (Exception e)
            {

            }
        }

        /// <summary>
        /// Last main entry invoked, set by ItemInvokedCommand; OnDeactivationTimer saves its title.
        /// </summary>
        public ExternalNavigationItem prevSelectedItem;
        /// <summary>
        /// The entry that currently carries the light-theme marking; the next restyle puts it back
        /// to its plain key and white.
        /// </summary>
        public ExternalNavigationItem previosSelectedItem;
        /// <summary>
        /// Last options entry invoked; BeforeSelectionChanged treats reselecting it, like
        /// reselecting prevSelectedItem, as no change.
        /// </summary>
        public ExternalNavigationItem prevSelectedOptionItem;
        bool isPrevSelectedIsOption;
        /// <summary>
        /// Decides whether a menu selection may proceed; false cancels it. When a record is open in
        /// the edit grid, the user chooses Save or Discard first: closing the dialog cancels,
        /// Discard ends a pending record creation, Save saves, and both of those switch the record
        /// to the view grid and allow the change.
        /// </summary>
        public async Task<bool> BeforeSelectionChanged(ExternalNavigationItem newSelected)
        {
            if (newSelected == prevSelectedItem || newSelected == prevSelectedOptionItem)
            {
                return false;
            }

            var parentItemsSource = ItemsSourceHelper.GetParentItemsSourceIfExist();
            if (parentItemsSource != null)
            {
                // In detail context are opened - record edit or new record creation?
                if (parentItemsSource.SelectedItem is InternalNavigationRecordItem recordItem && recordItem.GridType == GridType.Edit)
                {
                    var dialog = new ModalDialog("CANCEL_SAVING_RECORD_ALERT_DESKTOP".GetLocalizedString(), "",
                        "SAVE".GetLocalizedString(), true, "DISCARD".GetLocalizedString(), null);

                    await dialog.ShowAsync();

                    if (dialog.ResultObject == null || dialog.ResultObject.Result == null)
                    {
                        return false;
                    }
                    else if (dialog.ResultObject.Result == false)
                    {
                        if (parentItemsSource.CreationItem != null)
                        {
                            await parentItemsSource.CreationItem_RecordCreationEnd(false);
                        }
                    }
                    else if (dialog.ResultObject.Result == true)
                    {
                        await recordItem.ViewModel.SaveEditInternal(false);
                    }
                    recordItem.SetForceFrameContent(GridType.View);
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Refills the vault entries from vaultsService, sorts them like the regeneration and, with
        /// forseSetSelectedDefault true, selects and light-styles the first entry. The whole method
        /// swallows failures.
        /// </summary>
        public void SetVaults(bool forseSetSelectedDefault = true)
        {
            try
            {
                if (VaultsItem == null)
                {
                    InitializeVaultsListItem();
                }
                VaultsItem.Vaults.Clear();

                foreach (var vault in vaultsService.Vaults)
                {
                    // Vaults with an empty name get no entry.
                    if (string.IsNullOrEmpty(vault.Name))
                        continue;

                    // The default vault entry carries its page as Tag, is not editable and has no
                    // edit command; the other entries get the shared icon when there is more than
                    // one partner.
                    if (vault.IsDefault)
                    {
                        VaultsItem.Vaults.Add(new ExternalNavigationVaultItem()
                        {
                            Title = vault.Name,
                            Tag = vault.VaultPage,
                            SideIconKey = "VaultSideIcon",
                            Vault = vault,
                            IsEditable = false,
                            ViewCommand = ViewVaultCommand
                        });
                        vault.SelfExternalItem = VaultsItem.Vaults.Last();
                    }
                    else if (vault.SelfInternalItem != null && vault.RpcVault.Removed == 0)
                    {
                        VaultsItem.Vaults.Add(new ExternalNavigationVaultItem()
                        {
                            Title = vault.Name,
                            SideIconKey = vault.RpcVault.Partners?.Length > 1 ? "VaultSharedSideIcon" : "VaultSideIcon",
                            Vault = vault,
                            IsEditable = true,
                            ViewCommand = ViewVaultCommand,
                            EditCommand = EditVaultCommand
                        });
                        vault.SelfExternalItem = VaultsItem.Vaults.Last();
                    }
                }

                var loadedVaults = new ObservableCollection<ExternalNavigationVaultItem>(VaultsItem.Vaults);
                var sortedVaults = new ObservableCollection<ExternalNavigationVaultItem>(loadedVaults.OrderBy(i => i.Title));
                // First throws when there is no default vault, and the outer catch then leaves
                // Vaults filled in service order with no forced selection.
                sortedVaults.Move(sortedVaults.IndexOf(sortedVaults.First(t => t.Vault.IsDefault)), 0);
                // Uses the same rule as the regeneration: with more than three entries, while the
                // expander property reads false, a selected entry at index 3 or later moves to
                // slot 2.
                if (loadedVaults.Count > 3 && !IsVaultsExpenderNotOpen)
                {
                    try
                    {
                        int selectedIndex = sortedVaults.IndexOf(sortedVaults.First(t => t.Title == VaultsItem?.SelectedVault?.Title));
                        if (selectedIndex >= 3)
                        {
                            sortedVaults.Move(selectedIndex, 2);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                VaultsItem.Vaults = new ObservableCollection<ExternalNavigationVaultItem>(sortedVaults);

                if (forseSetSelectedDefault && VaultsItem.Vaults.Count != 0)
                {
                    try
                    {
                        // After the sort the first entry is the default vault.
                        VaultsItem.SelectedVault = VaultsItem.Vaults.First();
                        if (themeService.Theme == AppServices.Theme.Light)
                        {
                            try
                            {
                                VaultsItem.SelectedVault.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));
                                switch (VaultsItem.SelectedVault.SideIconKey)
                                {
                                    case "VaultSharedSideIcon":
                                        VaultsItem.SelectedVault.SideIconKey = "VaultSharedSideIconLight";
                                        break;
                                    case "VaultSideIcon":
                                        VaultsItem.SelectedVault.SideIconKey = "VaultSideIconLight";
                                        break;
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Each read builds a new command, so every entry keeps the instance it was given. A vault
        /// entry switches its page to the view frame, the all-vaults entry clears the tag
        /// selection, and both are then selected; failures are swallowed.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<ExternalNavigationVaultItem> ViewVaultCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<ExternalNavigationVaultItem>(
                    (externalNavigationItem) =>
                {
                    try
                    {
                        if (!externalNavigationItem.Vault.IsAllVault)
                        {
                            ((externalNavigationItem.Tag as VaultPage).DataContext as VaultViewModel).SetVaultViewFrameAsContent();
                        }
                        else
                        {
                            TagsItem.SelectedTag = null;
                        }
                        VaultsItem.SelectedVault = externalNavigationItem;
                    }

                    catch (Exception e)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Opens the vault's edit frame and selects the entry. SetVaultEditFrameAsContent gets true
        /// only when the vaults list is the menu selection and this entry is already the selected
        /// vault. The lambda is async, so exceptions are only caught by its own try.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand<ExternalNavigationVaultItem> EditVaultCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand<ExternalNavigationVaultItem>(
                    async (externalNavigationVaultItem) =>
                {
                    try
                    {
                        var subscriptionExpired = SimpleIoc.Default.GetInstance<AccountService>().IsSubscriptionExpired;

                        if (SelectedItem == VaultsItem && VaultsItem.SelectedVault == externalNavigationVaultItem)
                        {
                            await ((externalNavigationVaultItem.Tag as VaultPage).DataContext as VaultViewModel).SetVaultEditFrameAsContent(true);
                        }
                        else
                        {
                            await ((externalNavigationVaultItem.Tag as VaultPage).DataContext as VaultViewModel).SetVaultEditFrameAsContent(false);
                        }

                        VaultsItem.SelectedVault = externalNavigationVaultItem;
                    }
                    catch (Exception e)
                    {
                    }
                });
            }
        }

        /// <summary>
        /// Runs after a main menu entry is chosen. The vaults list navigates to the selected
        /// vault's page, a Type tag navigates by type and any other tag by the object itself; the
        /// entry then becomes the recorded main selection and the options selection is forgotten.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand ItemInvokedCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    // it's only allowed to check if hamburger menu selected object is not null.
                    if (!(hamburgerMenu.SelectedItem is ExternalNavigationItem) || hamburgerMenu.SelectedItem == null)
                    {
                        return;
                    }
                    ExternalNavigationItem currentItem = hamburgerMenu.SelectedItem as ExternalNavigationItem;
                    if (currentItem is ExternalNavigationVaultsListItem)
                    {
                        externalNavigationService.Navigate(VaultsItem?.SelectedVault?.Tag);
                    }
                    else
                    {
                        if (currentItem.Tag is Type)
                        {
                            externalNavigationService.Navigate(currentItem.Tag as Type);
                        }
                        else
                        {
                            externalNavigationService.Navigate(currentItem.Tag);
                        }
                    }

                    SelectedItem = currentItem;
                    prevSelectedItem = currentItem;
                    prevSelectedOptionItem = null;
                    isPrevSelectedIsOption = false;
                });
            }
        }



        /// <summary>
        /// Runs after an options entry is chosen. It navigates when the entry has a Tag, records
        /// the entry even when it has none, and clears the main-selection records.
        /// </summary>
        public GalaSoft.MvvmLight.Command.RelayCommand OptionItemInvokedCommand
        {
            get
            {
                return new GalaSoft.MvvmLight.Command.RelayCommand(async () =>
                {
                    if (!(hamburgerMenu.SelectedOptionsItem is ExternalNavigationItem) || hamburgerMenu.SelectedOptionsItem == null)
                    {
                        return;
                    }

                    ExternalNavigationItem currentOptionItem = hamburgerMenu.SelectedOptionsItem as ExternalNavigationItem;

                    // The lock entry is recognized by its localized title; it starts the teardown
                    // through AppDeactivatingTimer and returns before any selection bookkeeping.
                    if (currentOptionItem.Title == "LOCK".GetLocalizedString())
                    {
                        messenger.SendEx(AppMessages.AppDeactivatingTimer);
                        return;
                    }
                    if (currentOptionItem.Tag != null)
                    {
                        if (currentOptionItem.Tag is Type)
                        {
                            externalNavigationService.Navigate(currentOptionItem.Tag as Type);
                        }
                        else
                        {
                            externalNavigationService.Navigate(currentOptionItem.Tag);
                        }
                    }

                    SelectedOptionsItem = currentOptionItem;
                    prevSelectedOptionItem = currentOptionItem;
                    prevSelectedItem = null;
                    previosSelectedItem = null;
                    isPrevSelectedIsOption = true;
                });
            }
        }


        private int RefreshTagsDebounce;
        /// <summary>
        /// Debounced by 150 ms. Syncs vaults with the cloud, falling back to storage, then rebuilds
        /// the sorted tag list across all vaults and saves the vaults back to storage. Without
        /// sync, only the tag list is rebuilt from the vaults the sync service holds.
        /// </summary>
        public async Task OnRefreshTagsFromPayload(RecordType recordType, bool sync = true)
        {
            // Three refreshes requested within 150 ms run once, for the last request only.
            RefreshTagsDebounce++;
            await Task.Delay(150);
            if (--RefreshTagsDebounce != 0) return;

            try
            {
                var accountService = SimpleIoc.Default.GetInstance<AccountService>();
                var rpcService = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
                var storageService = SimpleIoc.Default.GetInstance<StorageService>();
                var syncService = SimpleIoc.Default.GetInstance<SyncService>();
                List<RpcVault> allvaultList = new List<RpcVault>();
                // Without sync, the tag list is built from the vaults the sync service holds; this
                // assigns the local_list field declared further down.
                local_list = syncService.syncedTypes.Keys.ToArray();

                if (sync)
                {
                    try
                    {
                        // When the cloud sync throws, the stored vaults are used as they are.
                        local_list = await syncService.SyncVaultsWithCloud(storageService.LoadVaultsForUser(accountService.Login));
                    }
                    catch (Exception e)
                    {
                        local_list = storageService.LoadVaultsForUser(accountService.Login);
                    }
                }

                // With no vaults at all, the tag list and HideTagsList keep their previous values.
                if (local_list.Count() > 0)
                {
                    var TagsFromVaults = new List<TagsModelRpc>();
                    foreach (RpcVault Vault in local_list)
                    {
                        var VaultTagListFromRecords = new ObservableCollection<TagsModelRpc>();
                        try
                        {
                            foreach (VaultRecord record in Vault.VaultRecords)
                            {
                                VaultRecord vaultRecord = new VaultRecord();
                                // SyncTags fills and returns the record it was given, so record
                                // and vaultRecord are the same object here.
                                vaultRecord = await SyncTags(record);
                                if (record.RecordTagsList.Count > 0)
                                {
                                    foreach (var recTagListItem in vaultRecord.RecordTagsList)
                                    {
                                        VaultTagListFromRecords.Add(recTagListItem);
                                        // Tags are made unique by their text across all vaults,
                                        // and the first record carrying a tag supplies its UUIDs.
                                        // Records tagged "work, home" and "work" give two entries,
                                        // with "work" pointing at the first record.
                                        if (TagsFromVaults.Count == 0)
                                        {
                                            TagsFromVaults.Add(new TagsModelRpc()
                                            {
                                                Tag = recTagListItem.Tag,
                                                TagIconColor = TagsToBrush.GetTagIconFromName(recTagListItem.Tag),
                                                VaultUUId = vaultRecord?.VaultUUID,
                                                RecordUUId = vaultRecord?.RecordUUID
                                            });
                                            continue;
                                        }
                                        if (TagsFromVaults.All(i => i.Tag.ToString() != recTagListItem.Tag))
                                        {
                                            TagsFromVaults.Add(new TagsModelRpc()
                                            {
                                                Tag = recTagListItem.Tag,
                                                TagIconColor = TagsToBrush.GetTagIconFromName(recTagListItem.Tag),
                                                VaultUUId = vaultRecord?.VaultUUID,
                                                RecordUUId = vaultRecord?.RecordUUID
                                            });
                                        }
                                    }
                                }
                                // A record type whose RpcRecord has no tag list takes the list of
                                // the record with its UUID.
                                if (recordType != null)
                                {
                                    if (recordType.RpcRecord?.RecordTagsList == null && recordType.RecordUUID == record.RecordUUID)
                                    {
                                        recordType.RpcRecord.RecordTagsList = record.RecordTagsList;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            System.Diagnostics.Debugger.Break();
                            System.Diagnostics.Debugger.Break();
                        }
                        // Each vault gets the tags of all its records without de-duplication: two
                        // records both tagged "work" put "work" in the list twice.
                        Vault.CurrentVaultTagsList = VaultTagListFromRecords;
                    }


                    // string.CompareTo compares with the current culture, so the order of the tag
                    // list follows the user's culture.
                    TagsFromVaults.Sort(delegate (TagsModelRpc x1, TagsModelRpc x2)
                    {
                        return x1.Tag.CompareTo(x2.Tag);
                    });
                    if (TagItemsSource != null)
                    {
                        TagItemsSource.Clear();
                        TagItemsSource = null;
                    }
                    TagItemsSource = new ObservableCollection<TagsModelRpc>(TagsFromVaults);
                    // The side menu's tag list, each tag with the vaults whose records carry it.
                    // The chosen tag keeps its entry, so the list's selection (and the tag search
                    // on the "All items" page) outlives the rebuild.
                    if (TagsItem != null)
                    {
                        TagsItem.Tags = new ObservableCollection<ExternalNavigationTag>(TagsFromVaults.Select(t => t.Tag == TagsItem.SelectedTag?.Tag ? TagsItem.SelectedTag : new ExternalNavigationTag(t,
                            local_list.Where(v => v.VaultRecords?.Any(r => r.RecordTagsList?.Any(rt => rt.Tag == t.Tag) == true) == true).Select(v => v.VaultUUID).ToList())));
                    }

                    if (TagItemsSource.Count == 0)
                    {
                        HideTagsList = true;
                    }
                    else
                    {
                        HideTagsList = false;
                    }
                }
                // GenerateRecordTypes sends OnRefreshTagsFromPayload, whose receiver comes here
                // without sync.
                if (sync)
                {
                    // in passes the array reference read-only; the generated record types are
                    // built before the synced vaults are saved back for the login.
                    syncService.GenerateRecordTypes(in local_list, true, true);
                    storageService.SaveVaultsForUser(accountService.Login, local_list);
                }
            }

            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        private int RefreshRecordTagsDebounce;
        RpcVault[] local_list;
        /// <summary>
        /// Debounced by 150 ms like OnRefreshTagsFromPayload. Fills the tag drop-out control with
        /// the decrypted tags of one record, each tagged with that record's vault and record UUIDs;
        /// a failure inside a vault marks that stored copy as not synced.
        /// </summary>
        public async Task OnRefreshRecordTagsFromPayload(RecordType recordType, TagsDropOutControl tagsDropOutControl)
        {
            RefreshRecordTagsDebounce++;
            await Task.Delay(150);
            if (--RefreshRecordTagsDebounce != 0) return;
            try
            {
                var accountService = SimpleIoc.Default.GetInstance<AccountService>();
                var rpcService = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
                var storageService = SimpleIoc.Default.GetInstance<StorageService>();

                List<RpcVault> allvaultList = new List<RpcVault>();
                // This local hides the local_list field and holds the vaults stored for the login,
                // not the synced ones.
                var local_list = storageService.LoadVaultsForUser(accountService.Login);
                if (local_list.Count() > 0)
                {
                    foreach (RpcVault Vault in local_list)
                    {
                        try
                        {
                            if (Vault.VaultUUID == recordType.RpcRecord.VaultUUID)
                            {
                                // The vault is fetched from the service first; the records read
                                // below are those of the stored copy loaded above.
                                await rpcService.GetSingleVault(Vault.VaultUUID, true, (int)Vault.RevisionID);
                                ObservableCollection<TagsModelRpc> recordTags = new ObservableCollection<TagsModelRpc>();
                                VaultRecord prevRecord = new VaultRecord();
                                foreach (VaultRecord record in Vault.VaultRecords)
                                {
                                    if (record.RecordUUID == recordType.RecordUUID)
                                    {
                                        VaultRecord vaultRecord = new VaultRecord();
                                        vaultRecord = await SyncTags(record, recordType);

                                        if (record.RecordTagsList.Count > 0)
                                        {
                                            foreach (var recTagListItem in vaultRecord.RecordTagsList)
                                            {
                                                recordTags.Add(new TagsModelRpc()
                                                {
                                                    Tag = recTagListItem.Tag,
                                                    TagIconColor = TagsToBrush.GetTagIconFromName(recTagListItem.Tag),
                                                    VaultUUId = recordType?.RpcRecord.VaultUUID,
                                                    RecordUUId = recordType?.RecordUUID
                                                });
                                            }
                                        }
                                        // A record without tags gives the control an empty
                                        // collection.
                                        tagsDropOutControl.FilterTagsItemSourse = recordTags;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Vault.IsSynced = false;
                            System.Diagnostics.Debugger.Break();
                        }
                    }
                }
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Decrypts a record's payload with its vault UUID and replaces RecordTagsList with the
        /// distinct tag names found under components. An empty or unparsable payload gives an empty
        /// list, and the same record object is returned.
        /// </summary>
        private async Task<VaultRecord> SyncTags(VaultRecord vaultRecord, RecordType recordType = null)
        {
            var cryptoService = SimpleIoc.Default.GetInstance<CryptoService>();
            List<TagsModelRpc> TagsFromVault = new List<TagsModelRpc>();
            try
            {
                var DecodedString = cryptoService.DecryptEncodedString(vaultRecord?.PayLoad, vaultRecord?.VaultUUID);

                string valueTag = RecordGridComponents.TagInput?.InputText;

                JObject Components;
                try
                {
                    if (string.IsNullOrEmpty(DecodedString))
                        Components = new JObject();
                    else
                        Components = JObject.Parse(DecodedString).Value<JObject>("components");
                }
                catch (Exception e)
                {
                    Components = new JObject();
                }
                JObject tagsComponent = new JObject();

                // The tags value is parsed again as a JSON array, and each element's "name" is
                // read.
                if (Components.ContainsKey("tags"))
                {
                    // PayloadGenerator keeps the tags as a JSON string inside components.
                    foreach (var item in JArray.Parse(Components.Property("tags").Value.ToString()))
                    {
                        // Names are de-duplicated as they come: tags named "a", "a" and "b" give
                        // "a" and "b"; after the first entry, empty names are skipped.
                        if (TagsFromVault.Count == 0)
                        {
                            TagsFromVault.Add(new TagsModelRpc()
                            {
                                Tag = item.Value<string>("name"),
                                TagIconColor = TagsToBrush.GetTagIconFromName(item.Value<string>("name")),
                                VaultUUId = vaultRecord?.VaultUUID,
                                RecordUUId = vaultRecord?.RecordUUID
                            });
                        }
                        else
                        {
                            if (TagsFromVault.All(i => i.Tag != item.Value<string>("name")))
                            {
                                if (!item.Value<string>("name").IsNullOrEmpty())
                                {
                                    TagsFromVault.Add(new TagsModelRpc()
                                    {
                                        Tag = item.Value<string>("name"),
                                        TagIconColor = TagsToBrush.GetTagIconFromName(item.Value<string>("name")),
                                        VaultUUId = vaultRecord?.VaultUUID,
                                        RecordUUId = vaultRecord?.RecordUUID
                                    });
                                }
                            }
                        }

                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debugger.Break();
            }
            // Runs even after a caught failure, so the record keeps whatever tags were read before
            // the failure.
            vaultRecord.RecordTagsList = new List<TagsModelRpc>(TagsFromVault);
            return vaultRecord;
        }

        /// <summary>
        /// Flips the tags expander between open and closed on each call.
        /// </summary>
        public void Expand_Tags_List()
        {
            IsTagExpenderOpen = !IsTagExpenderOpen;
        }
    }
}
