/*
 * Backs a security dashboard view. It reads problem counts and progress from a DashBoardService
 * and turns them into five problem tickets, one excellent-records ticket, a dark-web problem
 * total, a protection percentage with a speedometer angle and colour, and three checklist labels.
 * Construction resolves its services from SimpleIoc and builds the ticket lists in a fixed order:
 * weak, reused, expiring, vulnerable, compromised. Refresh and UpdateCounters address the tickets
 * by index in that order, so the order must not change. UpdateCounters handles
 * AllProblemsCountChanged only while IsNavigated is set, and both methods finish by recomputing
 * the speedometer. The view commands navigate to SelectedProblemsViewModel for a problem type only
 * when that type's count is positive.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;

using Passwarden.App.AppServices;
using Passwarden.App.Helpers.DashBoard;
using RpcClient.Rpc.Extended;

namespace Passwarden.App.ViewModels
{
    using System;
    using System.Collections.ObjectModel;
    using System.Diagnostics;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Media;
    using GalaSoft.MvvmLight.Ioc;
    using Helpers;

    using Models;

    using Newtonsoft.Json;

    using RpcClientExtended.DataObjects;


    using ModalDialog = Passwarden.App.Views.ModalDialog;
    using System.Threading.Tasks;
    using System.Windows.Controls;
    using System.Collections.ObjectModel;
    using Models;
    using Helpers.DashBoard;

    /// <inheritdoc />
    /// <summary>
    /// The dashboard view model.
    /// </summary>
    public class InternalDashboardViewModel : ViewModelBase
    {

        /// <summary>
        /// Used to subscribe to the login and unlock messages and to send the ExpandAnimation and
        /// NavigateOnPurchases messages from the view commands.
        /// </summary>
        public IMessenger messenger;

        /// <summary>
        /// The single source of every count, progress flag and overall Progress value shown here;
        /// its AllProblemsCountChanged event is hooked in the constructor.
        /// </summary>
        public DashBoardService dashBoardService { get; set; }

        /// <summary>
        /// Performs the navigation to SelectedProblemsViewModel, passing the ProblemType that a
        /// ticket's command picks.
        /// </summary>
        public IExternalNavigationService externalNavigationService;

        /// <summary>
        /// Used only by CheckMobilePW to list the devices registered for the account.
        /// </summary>
        private IRpcServiceExtended rpcService;

        /// <summary>
        /// Shared by all instances and resolved once in the static constructor; the vulnerable and
        /// compromised commands write the "dashboardenable" flag here after the user turns the
        /// feature on.
        /// </summary>
        private static readonly ISettings settings;

        /// <summary>
        /// Read on every GetColor call, so SecurityGuruOnMouseColor follows the theme that is
        /// current when the binding reads it.
        /// </summary>
        private static readonly IThemeService themeService;

        /// <summary>
        /// Its AccountStatus.IsPaidUser flag decides whether a locked vulnerable or compromised
        /// ticket opens the purchase page or the enable dialog.
        /// </summary>
        public static AccountService accountService;

        /// <summary>
        /// Raised only by the DarkWebVisibility setter, and only when the computed visibility
        /// differs from the stored one; a count change that leaves visibility the same does not
        /// raise it.
        /// </summary>
        public event Action DarkWebPromlemsCountChanged;

        private Visibility darkWebVisibility;

        public Visibility DarkWebVisibility
        {
            get
            {
                return this.darkWebVisibility;
            }

            set
            {
                // The incoming value is discarded and the visibility is recomputed. While the
                // dashboard is disabled it is always Visible. While enabled, it is Collapsed only
                // when DarkWebProblemsCount is exactly "0", so "0" hides it and "3" or "99+" keep
                // it shown. This is why callers can simply assign Visible after updating the
                // count.
                if (!this.IsDashBoardEnable)
                {
                    value = Visibility.Visible;
                }
                else
                {
                    if (this.DarkWebProblemsCount != "0")
                    {
                        value = Visibility.Visible;
                    }
                    else
                    {
                        value = Visibility.Collapsed;
                    }
                }
                // No PropertyChanged is raised here; observers learn of the change only through
                // DarkWebPromlemsCountChanged.
                if (this.darkWebVisibility != value)
                {
                    this.darkWebVisibility = value;
                    this.DarkWebPromlemsCountChanged?.Invoke();
                }
            }
        }
        
        private bool isDashBoardEnable;

        /// <summary>
        /// Controls several things: whether the vulnerable and compromised tickets are enabled,
        /// which icons and descriptions they show, a 3-point deduction in the speedometer and the
        /// extended-protection checklist label. The setter does not persist the flag; the commands
        /// save it through settings.
        /// </summary>
        public bool IsDashBoardEnable
        {
            get
            {
                return this.isDashBoardEnable;
            }
            set
            {
                this.Set(ref this.isDashBoardEnable, value);
            }
        }

        private bool isAddEnabled;

        public bool IsAddEnabled
        {
            get
            {
                return this.isAddEnabled;
            }
            set
            {
                this.Set(ref this.isAddEnabled, value);
            }
        }


        private int intCount;

        /// <summary>
        /// Runs once for the type, before the first instance is created or a static member is used.
        /// The ISettings, IThemeService and AccountService registrations must therefore already
        /// exist in SimpleIoc.Default, or GetInstance throws and the type cannot be used.
        /// </summary>
        static InternalDashboardViewModel()
        {
            settings = SimpleIoc.Default.GetInstance<ISettings>();
            themeService = SimpleIoc.Default.GetInstance<IThemeService>();
            accountService = SimpleIoc.Default.GetInstance<AccountService>();
        }

        /// <summary>
        /// Holds the five problem tickets in the order weak, reused, expiring, vulnerable,
        /// compromised. Refresh and UpdateCounters write to indexes 0 to 4 directly, so the list
        /// must hold at least five items in this order before either runs.
        /// </summary>
        public ObservableCollection<DarkWebMonitor_Ticket> TicketsCollection = new ObservableCollection<DarkWebMonitor_Ticket>();

        /// <summary>
        /// Holds only the excellent-records ticket, at index 0, which the refresh methods and the
        /// mouse commands address directly.
        /// </summary>
        public ObservableCollection<DarkWebMonitor_Ticket> Safe_Passwords = new ObservableCollection<DarkWebMonitor_Ticket>();

        /// <summary>
        /// A second set of the same five tickets, in the same order as TicketsCollection but as
        /// separate objects. Each ticket's SecurityGuruColor here is set from its own count, and
        /// the mouse commands search this list first.
        /// </summary>
        public ObservableCollection<DarkWebMonitor_Ticket> Action_Required = new ObservableCollection<DarkWebMonitor_Ticket>();


        public int IntCount
        {
            get => this.intCount;
            set => Set(ref this.intCount, value);
        }

        private string stringTest;
        private double rotateAngle;
        private int protectionRatePersentage;

        private string protectionRateColor;
        private Brush protectionRateBrush;

        private string darkWebProblemsCount;


        public string StringTest
        {
            get => this.stringTest;
            set => Set(ref this.stringTest, value);
        }

        public double RotateAngle
        {
            get => rotateAngle;
            set
            {
                Set(ref rotateAngle, value);
            }
        }

        /// <summary>
        /// Negative values are clamped to zero, so after a run of deductions the stored value never
        /// drops below 0; for example, assigning 2 - 5 stores 0. No upper bound is applied.
        /// </summary>
        public int ProtectionRatePersentage
        {
            get => this.protectionRatePersentage;
            set
            {
                if (value < 0)
                {
                    value = 0;
                }
                this.Set(ref this.protectionRatePersentage, value);

            }
        }

        public string ProtectionRateColor
        {
            get => protectionRateColor;
            set
            {
                Set(ref protectionRateColor, value);
            }
        }

        public Brush ProtectionRateBrush
        {
            get => protectionRateBrush;
            set
            {
                Set(ref protectionRateBrush, value);
            }
        }

        /// <summary>
        /// A URI scheme that CheckInstalledAppAsync passes to the helper to detect whether the
        /// companion VPN app is installed.
        /// </summary>
        private System.Uri vpnuUri = new Uri("vpnunlimited:");
         

        /// <summary>
        /// Kept as a string so that totals above 99 can be shown as "99+". DarkWebVisibility
        /// compares this text with "0", so the count must be set before visibility is assigned.
        /// </summary>
        public string DarkWebProblemsCount
        {
            get => this.darkWebProblemsCount;
            set
            {
                Set(ref darkWebProblemsCount, value);
            }
        }

        private string darkWebMonitorString;

        public string DarkWebMonitorString
        {
            get => this.darkWebMonitorString;
            set
            {
                Set(ref darkWebMonitorString, value);
            }
        }


        private string stringExtendedProtection;

        private string stringSetupmobile;

        private string stringSetupVpnu;


        /// <summary>
        /// Set by CheckInstalledAppAsync. When false, the speedometer loses 5 points and the VPN
        /// checklist line shows its pending text and colour.
        /// </summary>
        private bool vpnUnlimitedBoolStatus;

        /// <summary>
        /// Set by CheckMobilePW after each login or unlock. When false, the speedometer loses 3
        /// points and the mobile checklist line shows its pending state.
        /// </summary>
        private bool mobileBoolStatus;

        public string StringExtendedProtection
        {
            get => stringExtendedProtection;
            set
            {
                Set(ref this.stringExtendedProtection, value);
            }
        }

        public string StringSetupMobile
        {
            get => stringSetupmobile;
            set
            {
                Set(ref this.stringSetupmobile, value);
            }
        }

        public string StringSetupVpnu
        {
            get => this.stringSetupVpnu;
            set
            {
                Set(ref this.stringSetupVpnu, value);
            }
        }

        public bool VPNUnlimitedBoolStatus
        {
            get => this.vpnUnlimitedBoolStatus;
            set
            {
                Set(ref this.vpnUnlimitedBoolStatus, value);
            }
        }

        public bool MobileBoolStatus
        {
            get => this.mobileBoolStatus;
            set
            {
                Set(ref this.mobileBoolStatus, value);
            }
        }

        private string extendedColour;
        private string mobileColour;
        private string vpnuColour;


        /// <summary>
        /// Colour strings for the three checklist lines, always assigned together with their labels
        /// in CheckSecurityGuru.
        /// </summary>
        public string ExtendedColour
        {
            get => this.extendedColour;
            set => Set(ref this.extendedColour, value);
        }
        public string MobileColour
        {
            get => this.mobileColour;
            set => Set(ref this.mobileColour, value);
        }
        public string VpnuColour
        {
            get => this.vpnuColour;
            set => Set(ref this.vpnuColour, value);
        }

        /// <summary>
        /// Gates UpdateCounters; while false, count-change events from the service are ignored and
        /// only an explicit Refresh updates the tickets. Nothing in this class sets it.
        /// </summary>
        public bool IsNavigated { get; set; }

        private string securityGuruOnMouseColor;

        /// <summary>
        /// Static, so both speedometer methods are serialised across every instance of this view
        /// model, not only within one.
        /// </summary>
        private static object syncCountSpeed = new object();

        /// <summary>
        /// The getter returns a colour chosen from the current theme; the setter calls GetColor and
        /// discards both its result and the assigned value, so binding writes have no effect.
        /// </summary>
        public string SecurityGuruOnMouseColor
        {
            get
            {
                return GetColor();
            }
            set
            {
                GetColor();
            }
        }
        /// <summary>
        /// The Light theme and any unlisted theme get the same colour string; only Dark gets a
        /// different one.
        /// </summary>
        private string GetColor()
        {
            switch (themeService.Theme)
            {
                case Theme.Light:
                    return "#404465";
                case Theme.Dark:
                    return "#272A2F";
                default:
                    return "#404465";
            }
        }
        /// <summary>
        /// The order matters. Services are resolved first because the ticket generators read
        /// dashBoardService. The lists are built next, and the count-change handler is attached
        /// only after the lists exist, because UpdateCounters indexes into them.
        /// </summary>
        public InternalDashboardViewModel()
        {
            externalNavigationService = SimpleIoc.Default.GetInstance<IExternalNavigationService>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            rpcService = SimpleIoc.Default.GetInstance<IRpcServiceExtended>();
            dashBoardService = DashBoardService.GetDashBoard();

            // Fills Action_Required with the five problem tickets in the same order as
            // TicketsCollection, so the same index refers to the same problem in both lists.
            if (Action_Required.Count == 0)
            {
                Action_Required.Add(Generate_WeakPassword_Ticket());
                Action_Required.Add(Generate_ReusedPasswords_Ticket());
                Action_Required.Add(Generate_Expired_Ticket());
                Action_Required.Add(Generate_Vulnurable_Ticket());
                Action_Required.Add(Generate_Compromised_Ticket());
            }
            // Builds TicketsCollection and Safe_Passwords and sets the initial dark-web total and
            // visibility.
            InitList();

            // Not awaited, since it is async void: the checklist labels and the VPN status fill in
            // later, after the constructor has returned.
            this.CheckSecurityGuru();
            dashBoardService.AllProblemsCountChanged += UpdateCounters;

            // Assigning 0 before the real Progress makes the second assignment a change whenever
            // Progress is non-zero, so MvvmLight's Set raises PropertyChanged for it.
            RotateAngle = 0;
            ProtectionRatePersentage = 0;
            ProtectionRatePersentage = (int)dashBoardService.Progress;


            // The mobile-device check runs on each login and each unlock, not at construction, so
            // MobileBoolStatus stays false until one of these messages arrives.
            messenger.Subscribe(AppMessages.Login, this, this.CheckMobilePW, true);

            messenger.Subscribe(AppMessages.AppUnlocked, this, this.CheckMobilePW, true);
        }

        /// <summary>
        /// Sets MobileBoolStatus to true as soon as any device reports a platform that, lowercased,
        /// equals iphone, android or ipad, then returns. If no device matches, or the RPC call or a
        /// null field throws, the status ends up false. It does not recompute the speedometer or
        /// the checklist labels.
        /// </summary>
        private async void CheckMobilePW()
        {
            try
            {
                // Queries the devices registered for the account through the RPC service.
                var devices = await this.rpcService.GetDevices("passwarden");
                foreach (var device in devices.Devices)
                {
                    if (device.Platform.ToLower().Equals("iphone") || device.Platform.ToLower().Equals("android") || device.Platform.ToLower().Equals("ipad"))
                    {
                        this.MobileBoolStatus = true;
                        return;
                    }
                }
            }
            catch
            {
                this.MobileBoolStatus = false;
            }
            this.MobileBoolStatus = false;
        }

        /// <summary>
        /// Recomputes the protection percentage from the service's Progress minus fixed deductions,
        /// picks a brush colour band, then rebuilds RotateAngle from zero in 1.8-degree steps.
        /// Refresh calls it, so the needle is reset and redrawn on every explicit refresh. The
        /// static lock keeps it from running at the same time as the real-time variant.
        /// </summary>
        public async void CountSpeedometerAngle()
        {

            lock (syncCountSpeed)
            {
                // Resetting both values to zero first means the view sees the needle and the
                // percentage drop before they are raised to the new value.
                this.RotateAngle = 0;
                this.ProtectionRatePersentage = 0;
                this.ProtectionRatePersentage = (int)dashBoardService.Progress;
                // Deductions: 3 points when the dashboard is disabled, 5 when the VPN app is
                // missing and 3 when no mobile device is found. For example, Progress 70 with all
                // three missing gives 70 - 3 - 5 - 3 = 59, which falls in the 56 to 60 colour
                // band. Because the setter clamps each step, Progress 4 becomes 1, then 0, then
                // stays 0.
                if (this.IsDashBoardEnable == false)
                {
                    this.ProtectionRatePersentage = this.ProtectionRatePersentage - 3;
                }
                if (this.VPNUnlimitedBoolStatus == false)
                {
                    this.ProtectionRatePersentage = this.ProtectionRatePersentage - 5;
                }
                if (this.MobileBoolStatus == false)
                {
                    this.ProtectionRatePersentage = this.ProtectionRatePersentage - 3;
                }
                if (this.ProtectionRatePersentage < 0)
                {
                    this.protectionRatePersentage = 0;
                }

                try
                {
                    // The brush is created inside a dispatcher callback, so it is built on the UI
                    // thread that renders it. Because the callback runs later, it reads
                    // ProtectionRatePersentage at that moment, not at the time it was queued.
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // The bands are cumulative upper bounds checked in order: up to 40, then
                        // one colour for each further 5-point step up to 80. Anything above 80
                        // uses the same colour as the 76 to 80 band.
                        if (this.ProtectionRatePersentage <= 40)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F25D50"));
                        }
                        else if (this.ProtectionRatePersentage <= 45)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DB6442"));
                        }
                        else if (this.ProtectionRatePersentage <= 50)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C86C39"));
                        }
                        else if (this.ProtectionRatePersentage <= 55)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AF7930"));
                        }
                        else if (this.ProtectionRatePersentage <= 60)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9A872B"));
                        }
                        else if (this.ProtectionRatePersentage <= 65)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#829828"));
                        }
                        else if (this.ProtectionRatePersentage <= 70)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6DA927"));
                        }
                        else if (this.ProtectionRatePersentage <= 75)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#56BF2A"));
                        }
                        else if (this.ProtectionRatePersentage <= 80)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#53C22B"));
                        }
                        else
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#53C22B"));
                        }
                    }));
                }
                catch
                {
                    Debugger.Break();
                }

                // Adds 1.8 degrees for each percentage point, so the final angle is percentage ×
                // 1.8; for example 59 gives 106.2 degrees and 100 gives 180.
                for (var i = 0; i < this.ProtectionRatePersentage; i++)
                {
                    this.RotateAngle += 1.8;
                    if (i % 5 == 0)
                    {
                        Task.Delay(55);
                    }
                }
            }



        }

        /// <summary>
        /// Uses the same percentage, deductions and colour bands as CountSpeedometerAngle, but sets
        /// RotateAngle in one step without resetting to zero first. This lets count changes handled
        /// by UpdateCounters move the needle directly instead of replaying the sweep.
        /// </summary>
        public async void CountSpeedometerAngleRealTime()
        {
            lock (syncCountSpeed)
            {

                // No zero reset here. If the computed value equals the current one, MvvmLight
                // raises no PropertyChanged for the percentage.
                this.ProtectionRatePersentage = (int)dashBoardService.Progress;
                if (this.IsDashBoardEnable == false)
                {
                    this.ProtectionRatePersentage = this.ProtectionRatePersentage - 3;
                }
                if (this.VPNUnlimitedBoolStatus == false)
                {
                    this.ProtectionRatePersentage = this.ProtectionRatePersentage - 5;
                }
                if (this.mobileBoolStatus == false)
                {
                    this.ProtectionRatePersentage = this.ProtectionRatePersentage - 3;
                }
                if (this.ProtectionRatePersentage < 0)
                {
                    this.protectionRatePersentage = 0;
                }

                try
                {
                    Application.Current.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        if (this.ProtectionRatePersentage <= 40)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F25D50"));
                        }
                        else if (this.ProtectionRatePersentage <= 45)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#DB6442"));
                        }
                        else if (this.ProtectionRatePersentage <= 50)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C86C39"));
                        }
                        else if (this.ProtectionRatePersentage <= 55)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#AF7930"));
                        }
                        else if (this.ProtectionRatePersentage <= 60)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#9A872B"));
                        }
                        else if (this.ProtectionRatePersentage <= 65)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#829828"));
                        }
                        else if (this.ProtectionRatePersentage <= 70)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#6DA927"));
                        }
                        else if (this.ProtectionRatePersentage <= 75)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#56BF2A"));
                        }
                        else if (this.ProtectionRatePersentage <= 80)
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#53C22B"));
                        }
                        else
                        {
                            this.ProtectionRateBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#53C22B"));
                        }
                    }));
                }
                catch
                {
                    Debugger.Break();
                }
                // Computes the angle directly: for example 80 percent gives 144 degrees.
                this.RotateAngle = (this.ProtectionRatePersentage * 1.8);
            }
        }

        /// <summary>
        /// Toggles the feature, tells the dashboard service about the new state and refreshes the
        /// checklist labels. It neither persists the flag nor refreshes the tickets; the commands
        /// that call it do both afterwards.
        /// </summary>
        public void DashBoardEnableClick()
        {
            this.IsDashBoardEnable = !this.IsDashBoardEnable;
            dashBoardService.DashBoardServiceEnabledChanged(IsDashBoardEnable);
            this.CheckSecurityGuru();
            this.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");
        }


        /// <summary>
        /// Sweeps RotateAngle from 0 to 180 on a thread-pool task, 100 steps of 1.8 degrees. It
        /// pauses 20 ms before the steps at i = 0, 10, …, 90, which is ten pauses in all. The call
        /// returns at once and does not wait for the sweep to finish.
        /// </summary>
        public void Start()
        {
            Task.Run(async () =>
            {
                RotateAngle = 0;
                for (var i = 0; i < 100; i++)
                {
                    RotateAngle += 1.8;
                    if (i % 10 == 0)
                    {
                        await Task.Delay(20);
                    }
                }
            });
        }



        /// <summary>
        /// Rewrites every ticket field from the service's current counts and then calls
        /// CountSpeedometerAngle. Unlike UpdateCounters it does not check IsNavigated. It assumes
        /// InitList has filled five tickets and one excellent ticket.
        /// </summary>
        public async void Refresh()
        {
            var expiredCount = dashBoardService.ExpiringProblemsCount;
            var vulnerableCount = dashBoardService.VulnerableProblemsCount;
            var compromisedCount = dashBoardService.CompromisedProblemsCount;
            // The dark-web total counts only the expiring, vulnerable and compromised problems;
            // weak and reused problems are excluded. For example, 3 + 100 + 0 = 103 is shown as
            // "99+".
            int count = compromisedCount + vulnerableCount + expiredCount;


            DarkWebProblemsCount = count > 99 ? "99+" : count.ToString();
            // Assigning Visible only triggers the recomputation in the setter, which uses the
            // count set just above.
            DarkWebVisibility = Visibility.Visible;


            // Each count is capped for display: 99 stays "99", while 100 or more becomes "99+".
            this.TicketsCollection[0].ProblemCount = this.dashBoardService.WeakProblemsCount > 99 ? "99+" : this.dashBoardService.WeakProblemsCount.ToString();
            this.TicketsCollection[1].ProblemCount = this.dashBoardService.ReusedProblemsCount > 99 ? "99+" : this.dashBoardService.ReusedProblemsCount.ToString();
            this.TicketsCollection[2].ProblemCount = this.dashBoardService.ExpiringProblemsCount > 99 ? "99+" : this.dashBoardService.ExpiringProblemsCount.ToString();
            this.TicketsCollection[3].ProblemCount = this.dashBoardService.VulnerableProblemsCount > 99 ? "99+" : this.dashBoardService.VulnerableProblemsCount.ToString();
            this.TicketsCollection[4].ProblemCount = this.dashBoardService.CompromisedProblemsCount > 99 ? "99+" : this.dashBoardService.CompromisedProblemsCount.ToString();

            // Each ticket's InProgress flag comes straight from the service's per-problem progress
            // flag.
            this.TicketsCollection[0].InProgress = dashBoardService.WeakProgress;
            this.TicketsCollection[1].InProgress = dashBoardService.ReusedProgress;
            this.TicketsCollection[2].InProgress = dashBoardService.ExpiringProgress;
            this.TicketsCollection[3].InProgress = dashBoardService.VulnerableProgress;
            this.TicketsCollection[4].InProgress = dashBoardService.CompromisedProgress;


            //Action_Required
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Runs synchronously on the UI dispatcher because these tickets are bound in the
                // view. The highlight is chosen by comparing the displayed text with "0", so a
                // capped "99+" still counts as a problem. Weak and reused tickets use one
                // highlight and the other three use another; a zero count gives every ticket the
                // same shared colour.
                Action_Required[0].ProblemCount = this.dashBoardService.WeakProblemsCount > 99 ? "99+" : this.dashBoardService.WeakProblemsCount.ToString();
                if (Action_Required[0].ProblemCount != "0")
                {
                    Action_Required[0].SecurityGuruColor = "#FFD54F";
                }
                else
                {
                    Action_Required[0].SecurityGuruColor = "#53C22B";
                }

                Action_Required[1].ProblemCount = this.dashBoardService.ReusedProblemsCount > 99 ? "99+" : this.dashBoardService.ReusedProblemsCount.ToString();
                if (Action_Required[1].ProblemCount != "0")
                {
                    Action_Required[1].SecurityGuruColor = "#FFD54F";
                }
                else
                {
                    Action_Required[1].SecurityGuruColor = "#53C22B";
                }

                Action_Required[2].ProblemCount = this.dashBoardService.ExpiringProblemsCount > 99 ? "99+" : this.dashBoardService.ExpiringProblemsCount.ToString();
                if (Action_Required[2].ProblemCount != "0")
                {
                    Action_Required[2].SecurityGuruColor = "#F52121";
                }
                else
                {
                    Action_Required[2].SecurityGuruColor = "#53C22B";
                }

                Action_Required[3].ProblemCount = this.dashBoardService.VulnerableProblemsCount > 99 ? "99+" : this.dashBoardService.VulnerableProblemsCount.ToString();
                if (Action_Required[3].ProblemCount != "0")
                {
                    Action_Required[3].SecurityGuruColor = "#F52121";
                }
                else
                {
                    Action_Required[3].SecurityGuruColor = "#53C22B";
                }

                Action_Required[4].ProblemCount = this.dashBoardService.CompromisedProblemsCount > 99 ? "99+" : this.dashBoardService.CompromisedProblemsCount.ToString();
                if (Action_Required[4].ProblemCount != "0")
                {
                    Action_Required[4].SecurityGuruColor = "#F52121";
                }
                else
                {
                    Action_Required[4].SecurityGuruColor = "#53C22B";
                }

                //Safe_Passwords
                this.Safe_Passwords[0].ProblemCount = this.dashBoardService.ExcellentRecordsCount > 99 ? "99+" : this.dashBoardService.ExcellentRecordsCount.ToString();
            }));


            // Vulnerable and compromised tickets can be used only while the dashboard feature is
            // enabled; the other three stay as they were created, enabled.
            this.TicketsCollection[3].IsEnabledTicket = this.IsDashBoardEnable;
            this.TicketsCollection[4].IsEnabledTicket = this.IsDashBoardEnable;

               // Each ticket switches between a problem text and an "excellent" text depending on
               // whether its count is above zero.
               this.TicketsCollection[0].Description = this.dashBoardService.WeakProblemsCount > 0 ? StringExtensions.GetLocalizedString("WEAK_PASSWORDS_DESCRIPTION") : StringExtensions.GetLocalizedString("WEAK_PASSWORDS_DESCRIPTION_EXCELLENT");
            this.TicketsCollection[1].Description = this.dashBoardService.ReusedProblemsCount > 0 ? StringExtensions.GetLocalizedString("REUSED_PASSWORDS_DESCRIPTION") : StringExtensions.GetLocalizedString("REUSED_PASSWORDS_DESCRIPTION_EXCELLENT");
            this.TicketsCollection[2].Description = this.dashBoardService.ExpiringProblemsCount > 0 ? StringExtensions.GetLocalizedString("EXPIRING_DESCRIPTION") : StringExtensions.GetLocalizedString("EXPIRING_DESCRIPTION_EXCELLENT");
            // While the dashboard is disabled, the vulnerable and compromised tickets always show
            // the problem text, whatever their counts.
            this.TicketsCollection[3].Description = this.dashBoardService.VulnerableProblemsCount > 0 || this.IsDashBoardEnable == false ? StringExtensions.GetLocalizedString("VULNERABLE_PASSWORDS_DESCRIPTION") : StringExtensions.GetLocalizedString("VULNERABLE_PASSWORDS_DESCRIPTION_EXCELLENT");
            this.TicketsCollection[4].Description = this.dashBoardService.CompromisedProblemsCount > 0 || this.IsDashBoardEnable == false ? StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNTS_DESCRIPTION") : StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNTS_DESCRIPTION_EXCELLENT");


            // Icons follow the same rule as descriptions: an active resource when the count is
            // positive, an inactive one at zero. The resource keys must exist in
            // Application.Current.Resources, or the cast of a null lookup leaves the icon empty.
            this.TicketsCollection[0].Ticket_Icon = this.dashBoardService.WeakProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Weak_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Weak_DrawingImage"];
            this.TicketsCollection[1].Ticket_Icon = this.dashBoardService.ReusedProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Reused_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Reused_DrawingImage"];
            this.TicketsCollection[2].Ticket_Icon = this.dashBoardService.ExpiringProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Expired_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Expired_DrawingImage"];
            // With the feature off, the vulnerable and compromised tickets always show their
            // active icons, matching their forced problem descriptions.
            if (this.IsDashBoardEnable == false)
            {
                this.TicketsCollection[3].Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Vulnerable_DrawingImage"];
                this.TicketsCollection[4].Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Compromized_DrawingImage"];
            }
            else
            {
                this.TicketsCollection[3].Ticket_Icon = this.dashBoardService.VulnerableProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Vulnerable_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Vulnerable_DrawingImage"];
                this.TicketsCollection[4].Ticket_Icon = this.dashBoardService.CompromisedProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Compromized_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Compromized_DrawingImage"];
            }


            CountSpeedometerAngle();
        }

        /// <summary>
        /// Each read of the getter builds a new command, and each generated ticket keeps the
        /// instance it received. A ticket matches only when its Title is the very same string
        /// object as the command parameter, as when the view binds the parameter to Title; an equal
        /// string made elsewhere does not match.
        /// </summary>
        public RelayCommand<object> MouseOverCommand
        {
            get
            {
                return new RelayCommand<object>((externalNavigationItem) =>
                {
                    foreach (DarkWebMonitor_Ticket item in Action_Required)
                    {
                        // The first matching ticket in Action_Required gets the hover foreground
                        // and the search stops; the excellent ticket is checked only if no problem
                        // ticket matched.
                        if (ReferenceEquals(item.Title, externalNavigationItem))
                        {
                            item.SecurityGuruOnMouseForegroundColor = "#FFFFFF";
                            return;
                        }
                    }
                    if (Safe_Passwords != null && Safe_Passwords.Count > 0)
                    {
                        if (ReferenceEquals(Safe_Passwords[0].Title, externalNavigationItem))
                        {
                            Safe_Passwords[0].SecurityGuruOnMouseForegroundColor = "#FFFFFF";
                        }
                    }
                }, false);
            }
        }

        /// <summary>
        /// Undoes MouseOverCommand, using the same reference match on Title and the same search
        /// order.
        /// </summary>
        public RelayCommand<object> MouseLeaveCommand
        {
            get
            {
                return new RelayCommand<object>((externalNavigationItem) =>
                {
                    foreach (DarkWebMonitor_Ticket item in Action_Required)
                    {
                        if (ReferenceEquals(item.Title, externalNavigationItem))
                        {
                            // Restores the colour from GetForegroundColor, the same call the
                            // generators use to set the initial value, so leaving returns the
                            // ticket to its starting foreground.
                            item.SecurityGuruOnMouseForegroundColor = item.GetForegroundColor();
                            return;
                        }
                    }
                    if (Safe_Passwords != null && Safe_Passwords.Count > 0)
                    {
                        if (ReferenceEquals(Safe_Passwords[0].Title, externalNavigationItem))
                        {
                            Safe_Passwords[0].SecurityGuruOnMouseForegroundColor = Safe_Passwords[0].GetForegroundColor();
                        }
                    }
                }, false);
            }
        }

        /// <summary>
        /// Handles the service's AllProblemsCountChanged event. It writes the same ticket fields as
        /// Refresh, finishes with CountSpeedometerAngleRealTime so the needle jumps instead of
        /// sweeping, and does nothing while IsNavigated is false. Any exception stops the pass at
        /// that step and is not passed on, so fields later in the sequence keep their previous
        /// values.
        /// </summary>
        private async void UpdateCounters()
        {
            try
            {
                if (IsNavigated)
                {
                    var expiredCount = dashBoardService.ExpiringProblemsCount;
                    var vulnerableCount = dashBoardService.VulnerableProblemsCount;
                    var compromisedCount = dashBoardService.CompromisedProblemsCount;
                    int count = compromisedCount + vulnerableCount + expiredCount;
                    // Same rule as in Refresh: only expiring, vulnerable and compromised problems
                    // are added, and a total above 99 is shown as "99+".
                    DarkWebProblemsCount = count > 99 ? "99+" : count.ToString();
                    DarkWebVisibility = Visibility.Visible;
                    TicketsCollection[0].ProblemCount = dashBoardService.WeakProblemsCount > 99 ? "99+" : dashBoardService.WeakProblemsCount.ToString();
                    TicketsCollection[1].ProblemCount = dashBoardService.ReusedProblemsCount > 99 ? "99+" : dashBoardService.ReusedProblemsCount.ToString();
                    TicketsCollection[2].ProblemCount = dashBoardService.ExpiringProblemsCount > 99 ? "99+" : dashBoardService.ExpiringProblemsCount.ToString();
                    TicketsCollection[3].ProblemCount = dashBoardService.VulnerableProblemsCount > 99 ? "99+" : dashBoardService.VulnerableProblemsCount.ToString();
                    TicketsCollection[4].ProblemCount = dashBoardService.CompromisedProblemsCount > 99 ? "99+" : dashBoardService.CompromisedProblemsCount.ToString();

                    TicketsCollection[0].InProgress = dashBoardService.WeakProgress;
                    TicketsCollection[1].InProgress = dashBoardService.ReusedProgress;
                    TicketsCollection[2].InProgress = dashBoardService.ExpiringProgress;
                    TicketsCollection[3].InProgress = dashBoardService.VulnerableProgress;
                    TicketsCollection[4].InProgress = dashBoardService.CompromisedProgress;

                    //Action_Required
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        Action_Required[0].ProblemCount = dashBoardService.WeakProblemsCount > 99 ? "99+" : dashBoardService.WeakProblemsCount.ToString();
                        if (Action_Required[0].ProblemCount != "0")
                        {
                            Action_Required[0].SecurityGuruColor = "#FFD54F";
                        }
                        else
                        {
                            Action_Required[0].SecurityGuruColor = "#53C22B";
                        }

                        Action_Required[1].ProblemCount = dashBoardService.ReusedProblemsCount > 99 ? "99+" : dashBoardService.ReusedProblemsCount.ToString();
                        if (Action_Required[1].ProblemCount != "0")
                        {
                            Action_Required[1].SecurityGuruColor = "#FFD54F";
                        }
                        else
                        {
                            Action_Required[1].SecurityGuruColor = "#53C22B";
                        }

                        Action_Required[2].ProblemCount = dashBoardService.ExpiringProblemsCount > 99 ? "99+" : dashBoardService.ExpiringProblemsCount.ToString();
                        if (Action_Required[2].ProblemCount != "0")
                        {
                            Action_Required[2].SecurityGuruColor = "#F52121";
                        }
                        else
                        {
                            Action_Required[2].SecurityGuruColor = "#53C22B";
                        }

                        Action_Required[3].ProblemCount = dashBoardService.VulnerableProblemsCount > 99 ? "99+" : dashBoardService.VulnerableProblemsCount.ToString();
                        if (Action_Required[3].ProblemCount != "0")
                        {
                            Action_Required[3].SecurityGuruColor = "#F52121";
                        }
                        else
                        {
                            Action_Required[3].SecurityGuruColor = "#53C22B";
                        }

                        Action_Required[4].ProblemCount = dashBoardService.CompromisedProblemsCount > 99 ? "99+" : dashBoardService.CompromisedProblemsCount.ToString();
                        if (Action_Required[4].ProblemCount != "0")
                        {
                            Action_Required[4].SecurityGuruColor = "#F52121";
                        }
                        else
                        {
                            Action_Required[4].SecurityGuruColor = "#53C22B";
                        }
                    }));
                    //Safe_Passwords
                    Safe_Passwords[0].ProblemCount = dashBoardService.ExcellentRecordsCount > 99 ? "99+" : dashBoardService.ExcellentRecordsCount.ToString();
                    // Here the excellent count is written outside the dispatcher callback, unlike
                    // in Refresh.
                    TicketsCollection[3].IsEnabledTicket = IsDashBoardEnable;
                    TicketsCollection[4].IsEnabledTicket = IsDashBoardEnable;
                    TicketsCollection[0].Description = dashBoardService.WeakProblemsCount > 0 ? StringExtensions.GetLocalizedString("WEAK_PASSWORDS_DESCRIPTION") : StringExtensions.GetLocalizedString("WEAK_PASSWORDS_DESCRIPTION_EXCELLENT");
                    TicketsCollection[1].Description = dashBoardService.ReusedProblemsCount > 0 ? StringExtensions.GetLocalizedString("REUSED_PASSWORDS_DESCRIPTION") : StringExtensions.GetLocalizedString("REUSED_PASSWORDS_DESCRIPTION_EXCELLENT");
                    TicketsCollection[2].Description = dashBoardService.ExpiringProblemsCount > 0 ? StringExtensions.GetLocalizedString("EXPIRING_DESCRIPTION") : StringExtensions.GetLocalizedString("EXPIRING_DESCRIPTION_EXCELLENT");

                    TicketsCollection[3].Description = dashBoardService.VulnerableProblemsCount > 0 || IsDashBoardEnable == false ? StringExtensions.GetLocalizedString("VULNERABLE_PASSWORDS_DESCRIPTION") : StringExtensions.GetLocalizedString("VULNERABLE_PASSWORDS_DESCRIPTION_EXCELLENT");
                    TicketsCollection[4].Description = dashBoardService.CompromisedProblemsCount > 0 || IsDashBoardEnable == false ? StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNTS_DESCRIPTION") : StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNTS_DESCRIPTION_EXCELLENT");

                    TicketsCollection[0].Ticket_Icon = dashBoardService.WeakProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Weak_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Weak_DrawingImage"];
                    TicketsCollection[1].Ticket_Icon = dashBoardService.ReusedProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Reused_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Reused_DrawingImage"];
                    TicketsCollection[2].Ticket_Icon = dashBoardService.ExpiringProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Expired_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Expired_DrawingImage"];
                    if (IsDashBoardEnable == false)
                    {
                        TicketsCollection[3].Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Vulnerable_DrawingImage"];
                        TicketsCollection[4].Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Compromized_DrawingImage"];
                    }
                    else
                    {
                        TicketsCollection[3].Ticket_Icon = dashBoardService.VulnerableProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Vulnerable_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Vulnerable_DrawingImage"];
                        TicketsCollection[4].Ticket_Icon = dashBoardService.CompromisedProblemsCount > 0 ? (DrawingImage)Application.Current.Resources["Active_Compromized_DrawingImage"] : (DrawingImage)Application.Current.Resources["Inactive_Compromized_DrawingImage"];
                    }

                    // Uses the real-time variant, so the needle moves straight to the new angle
                    // without being reset to zero.
                    CountSpeedometerAngleRealTime();
                }
            }
            catch
            {
            }

        }

        /// <summary>
        /// Opens the weak-password list only when at least one weak problem exists; a click at zero
        /// does nothing. ExpandAnimation is sent only after navigation succeeds. Exceptions are
        /// caught, so a failed navigation leaves the dashboard as it was.
        /// </summary>
        public RelayCommand<Models.DarkWebMonitor_Ticket> ViewWeakPasswordsCommand
        {
            get
            {
                return new RelayCommand<Models.DarkWebMonitor_Ticket>((externalNavigationItem) =>
                {
                    try
                    {
                        if (this.dashBoardService.WeakProblemsCount > 0)
                        {
                            externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.WeakProblem);
                            messenger.SendEx(AppMessages.ExpandAnimation);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }, false);
            }
        }


        /// <summary>
        /// Same pattern as the weak command, for expiring problems and ProblemType.ExpiringProblem.
        /// </summary>
        public RelayCommand<ExternalNavigationVaultItem> ViewExpiredCommand
        {
            get
            {
                return new RelayCommand<ExternalNavigationVaultItem>((externalNavigationItem) =>
                {
                    try
                    {
                        if (this.dashBoardService.ExpiringProblemsCount > 0)
                        {
                            externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.ExpiringProblem);
                            messenger.SendEx(AppMessages.ExpandAnimation);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }, false);
            }
        }
        /// <summary>
        /// Same pattern as the weak command, for reused problems and ProblemType.ReusedProblem.
        /// </summary>
        public RelayCommand<ExternalNavigationVaultItem> ViewReusedPasswordsCommand
        {
            get
            {
                return new RelayCommand<ExternalNavigationVaultItem>((externalNavigationItem) =>
                {
                    try
                    {
                        if (this.dashBoardService.ReusedProblemsCount > 0)
                        {
                            externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.ReusedProblem);
                            messenger.SendEx(AppMessages.ExpandAnimation);
                        }
                    }
                    catch (Exception e)
                    {

                    }

                }, false);
            }
        }

        /// <summary>
        /// While the dashboard feature is off, this command never navigates. A user without a paid
        /// account is sent to purchases; a paid user is asked to enable the feature, and on
        /// confirmation the feature is turned on, saved and the tickets refreshed. Only after the
        /// feature is on does a later click navigate, and only when vulnerable problems exist.
        /// </summary>
        public RelayCommand<ExternalNavigationVaultItem> ViewVulnerableCommand
        {
            get
            {
                return new RelayCommand<ExternalNavigationVaultItem>(async (externalNavigationItem) =>
                {
                    try
                    {
                        // The return after this block means that enabling the feature and
                        // navigating never happen on the same click.
                        if (!this.IsDashBoardEnable)
                        {
                            try
                            {
                                // The paid check reads AccountStatus from the AccountService
                                // resolved in the static constructor.
                                if (!accountService.AccountStatus.IsPaidUser)
                                {
                                    this.messenger.SendEx(AppMessages.NavigateOnPurchases);
                                }
                                else
                                {
                                    var infoDialog = new ModalDialog(StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TITLE"),
                                    StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TEXT"), StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_BUTTON"), false, StringExtensions.GetLocalizedString("CANCEL"),
                                                          "/Resources/passwarden_master_pass_logo.png");
                                    await infoDialog.ShowAsync();
                                    // Only an explicit true result enables the feature; false or
                                    // an empty result leaves it off.
                                    if (infoDialog.ResultObject.Result == true)
                                    {
                                        // DashBoardEnableClick toggles the flag; because this
                                        // branch runs only while it is false, the toggle always
                                        // turns it on. The flag is saved only after the toggle so
                                        // that the stored value is the new one.
                                        this.DashBoardEnableClick();
                                        settings.Set("dashboardenable", this.IsDashBoardEnable);
                                        this.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");
                                        // Refresh is async void and is not awaited; it rebuilds
                                        // the tickets, unlocks the vulnerable and compromised
                                        // tickets and restarts the speedometer.
                                        Refresh();
                                    }
                                }
                            }
                            catch (Exception e)
                            {

                            }



                            return;
                        }

                        // Navigation happens only with the feature enabled and at least one
                        // vulnerable problem.
                        if (this.dashBoardService.VulnerableProblemsCount > 0)
                        {
                            externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.VulnerableProblem);
                            messenger.SendEx(AppMessages.ExpandAnimation);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }, false);
            }
        }

        /// <summary>
        /// Mirrors ViewVulnerableCommand for compromised accounts, with the same purchase or
        /// enable-dialog path while the feature is off.
        /// </summary>
        public RelayCommand<ExternalNavigationVaultItem> ViewCompromisedCommand
        {
            get
            {
                return new RelayCommand<ExternalNavigationVaultItem>(async (externalNavigationItem) =>
                {
                    try
                    {
                        if (!this.IsDashBoardEnable)
                        {
                            try
                            {
                                if (!accountService.AccountStatus.IsPaidUser)
                                {
                                    this.messenger.SendEx(AppMessages.NavigateOnPurchases);
                                }
                                else
                                {
                                    var infoDialog = new ModalDialog(StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TITLE"),
                                    StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TEXT"), StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_BUTTON"), false, StringExtensions.GetLocalizedString("CANCEL"),
                                                          "/Resources/passwarden_master_pass_logo.png");
                                    await infoDialog.ShowAsync();
                                    if (infoDialog.ResultObject.Result == true)
                                    {
                                        this.DashBoardEnableClick();
                                        settings.Set("dashboardenable", this.IsDashBoardEnable);
                                        this.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");
                                        Refresh();
                                    }
                                }
                            }
                            catch
                            {

                            }
                            return;
                        }
                        // Navigation happens only with the feature enabled and at least one
                        // compromised problem.
                        if (this.dashBoardService.CompromisedProblemsCount > 0)
                        {
                            externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.CompromisedProblem);
                            messenger.SendEx(AppMessages.ExpandAnimation);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }, false);
            }
        }

        /// <summary>
        /// Opens the list of excellent records when there are any. Unlike the problem commands, it
        /// sends no ExpandAnimation message.
        /// </summary>
        public RelayCommand<ExternalNavigationVaultItem> ViewExcellentCommand
        {
            get
            {
                return new RelayCommand<ExternalNavigationVaultItem>((externalNavigationItem) =>
                {
                    try
                    {
                        // At zero excellent records the click does nothing.
                        if (this.dashBoardService.ExcellentRecordsCount > 0)
                        {
                            externalNavigationService.Navigate<SelectedProblemsViewModel>(ProblemType.Excellent);
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }, false);
            }
        }


        /// <summary>
        /// Sets the initial dark-web total, then creates six new tickets: five problem tickets
        /// appended to TicketsCollection in index order and the excellent ticket in Safe_Passwords.
        /// It only appends, so calling it twice would move the ticket pairs the refresh methods
        /// address away from indexes 0 to 4.
        /// </summary>
        private async void InitList()
        {
            var expiredCount = dashBoardService.ExpiringProblemsCount;
            var vulnerableCount = dashBoardService.VulnerableProblemsCount;
            var compromisedCount = dashBoardService.CompromisedProblemsCount;
            int count = compromisedCount + vulnerableCount + expiredCount;
            // Same capping and same three-problem total as in Refresh, so the badge is correct
            // before the first refresh.
            DarkWebProblemsCount = count > 99 ? "99+" : count.ToString();
            DarkWebVisibility = Visibility.Visible;


            DarkWebMonitor_Ticket weakTicket = Generate_WeakPassword_Ticket();
            DarkWebMonitor_Ticket reusedTicket = Generate_ReusedPasswords_Ticket();
            DarkWebMonitor_Ticket expiredTicket = Generate_Expired_Ticket();
            DarkWebMonitor_Ticket vulnerableTicket = Generate_Vulnurable_Ticket();
            DarkWebMonitor_Ticket compromisedTicket = Generate_Compromised_Ticket();
            DarkWebMonitor_Ticket exelentTicket = Generate_Exelent_Ticket();


            // This append order fixes the indexes that Refresh, UpdateCounters and Action_Required
            // depend on.
            TicketsCollection.Add(weakTicket);
            TicketsCollection.Add(reusedTicket);
            TicketsCollection.Add(expiredTicket);
            TicketsCollection.Add(vulnerableTicket);
            TicketsCollection.Add(compromisedTicket);

            Safe_Passwords.Add(exelentTicket);
        }

        /// <summary>
        /// The initial ProblemCount is the raw count, not capped at "99+"; capping starts with the
        /// first Refresh or UpdateCounters pass. Each ticket receives its own instances of the view
        /// and mouse commands, read from the property getters.
        /// </summary>
        private DarkWebMonitor_Ticket Generate_WeakPassword_Ticket()
        {
            var weak = new DarkWebMonitor_Ticket()
            {
                Title = StringExtensions.GetLocalizedString("WEAK_PASSWORD_TITLE"),
                Description = StringExtensions.GetLocalizedString("WEAK_PASSWORDS_DESCRIPTION"),
                Prioity = 1,
                ProblemCount = dashBoardService.WeakProblemsCount.ToString(),
                Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Weak_DrawingImage"],
                ProblemTaskCount = 50,
                SecurityGuruColor = "#53C22B",
                ViewCommand = ViewWeakPasswordsCommand,
                MouseOverCommand = MouseOverCommand,
                MouseLeaveCommand = MouseLeaveCommand,
                IsEnabledTicket = true,
                InProgress = false,
            };
            // Seeds the hover foreground with the colour MouseLeaveCommand later restores, so the
            // first hover and leave return the ticket to this value.
            weak.SecurityGuruOnMouseForegroundColor = weak.GetForegroundColor();
            return weak;
        }

        /// <summary>
        /// Built like the weak ticket, but with the reused texts, icon and command and its own
        /// Prioity and ProblemTaskCount values.
        /// </summary>
        private DarkWebMonitor_Ticket Generate_ReusedPasswords_Ticket()
        {
            var reused = new DarkWebMonitor_Ticket()
            {
                Title = StringExtensions.GetLocalizedString("REUSED_PASSWORD_TITLE"),
                Description = StringExtensions.GetLocalizedString("REUSED_PASSWORDS_DESCRIPTION"),
                Prioity = 2,
                ProblemCount = dashBoardService.ReusedProblemsCount.ToString(),
                Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Reused_DrawingImage"],
                ProblemTaskCount = 25,
                SecurityGuruColor = "#53C22B",
                ViewCommand = ViewReusedPasswordsCommand,
                MouseOverCommand = MouseOverCommand,
                MouseLeaveCommand = MouseLeaveCommand,
                IsEnabledTicket = true,
                InProgress = false,
            };
            reused.SecurityGuruOnMouseForegroundColor = reused.GetForegroundColor();
            return reused;
        }

        /// <summary>
        /// Starts with the other highlight colour used for the expiring, vulnerable and compromised
        /// tickets, although Refresh recomputes it from the count.
        /// </summary>
        private DarkWebMonitor_Ticket Generate_Expired_Ticket()
        {
            var expired = new DarkWebMonitor_Ticket()
            {
                Title = StringExtensions.GetLocalizedString("SECURITY_DASHBOARD_EXPIRING"),
                Description = StringExtensions.GetLocalizedString("EXPIRING_DESCRIPTION"),
                Prioity = 3,
                ProblemCount = dashBoardService.ExpiringProblemsCount.ToString(),
                Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Expired_DrawingImage"],
                ProblemTaskCount = 0,
                SecurityGuruColor = "#F52121",
                ViewCommand = ViewExpiredCommand,
                MouseOverCommand = MouseOverCommand,
                MouseLeaveCommand = MouseLeaveCommand,
                IsEnabledTicket = true,
                InProgress = false,
            };
            expired.SecurityGuruOnMouseForegroundColor = expired.GetForegroundColor();
            return expired;
        }

        /// <summary>
        /// IsEnabledTicket copies IsDashBoardEnable at creation; during construction this is still
        /// false, so the ticket starts disabled until a refresh runs with the feature on.
        /// </summary>
        private DarkWebMonitor_Ticket Generate_Vulnurable_Ticket()
        {
            var vulnurable = new DarkWebMonitor_Ticket()
            {
                Title = StringExtensions.GetLocalizedString("VULNERABLE_PASSWORD_TITLE"),
                Description = StringExtensions.GetLocalizedString("VULNERABLE_PASSWORDS_DESCRIPTION"),
                Prioity = 4,
                ProblemCount = dashBoardService.VulnerableProblemsCount.ToString(),
                Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Vulnerable_DrawingImage"],
                ProblemTaskCount = 0,
                SecurityGuruColor = "#F52121",
                IsEnabledTicket = IsDashBoardEnable,
                ViewCommand = ViewVulnerableCommand,
                MouseOverCommand = MouseOverCommand,
                MouseLeaveCommand = MouseLeaveCommand,
                InProgress = false,
            };
            vulnurable.SecurityGuruOnMouseForegroundColor = vulnurable.GetForegroundColor();
            return vulnurable;
        }

        /// <summary>
        /// Like the vulnerable ticket, it starts enabled or disabled according to IsDashBoardEnable
        /// at the moment it is created.
        /// </summary>
        private DarkWebMonitor_Ticket Generate_Compromised_Ticket()
        {
            var com = new DarkWebMonitor_Ticket()
            {
                Title = StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNT_TITLE"),
                Description = StringExtensions.GetLocalizedString("COMPROMISED_ACCOUNTS_DESCRIPTION"),
                Prioity = 5,
                ProblemCount = dashBoardService.CompromisedProblemsCount.ToString(),
                Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Compromized_DrawingImage"],
                ProblemTaskCount = 11,
                SecurityGuruColor = "#F52121",
                IsEnabledTicket = IsDashBoardEnable,
                ViewCommand = ViewCompromisedCommand,
                MouseOverCommand = MouseOverCommand,
                MouseLeaveCommand = MouseLeaveCommand,
                InProgress = false,
            };
            com.SecurityGuruOnMouseForegroundColor = com.GetForegroundColor();
            return com;
        }

        /// <summary>
        /// Sets no InProgress value, so the ticket keeps its type's default; its count is the
        /// number of excellent records rather than a problem count.
        /// </summary>
        private DarkWebMonitor_Ticket Generate_Exelent_Ticket()
        {
            var exelent = new DarkWebMonitor_Ticket()
            {
                Title = StringExtensions.GetLocalizedString("EXCELLENT"),
                Description = StringExtensions.GetLocalizedString("EXCELLENT"),
                Prioity = 5,
                ProblemCount = dashBoardService.ExcellentRecordsCount.ToString(),
                Ticket_Icon = (DrawingImage)Application.Current.Resources["Active_Compromized_DrawingImage"],
                ProblemTaskCount = 11,
                SecurityGuruColor = "#53C22B",
                IsEnabledTicket = true,
                ViewCommand = ViewExcellentCommand,
                MouseOverCommand = MouseOverCommand,
                MouseLeaveCommand = MouseLeaveCommand,
            };
            exelent.SecurityGuruOnMouseForegroundColor = exelent.GetForegroundColor();
            return exelent;
        }

        /// <summary>
        /// First waits for the installed-app probe, then sets each checklist line to its done or
        /// pending text and colour. The mobile line reads MobileBoolStatus as it is at that moment,
        /// so it shows pending until a login or unlock check has run and this method is called
        /// again.
        /// </summary>
        public async void CheckSecurityGuru()
        {
            await CheckInstalledAppAsync();
            // Every line uses the same pair of colours: one when done and another when pending.
            if (this.VPNUnlimitedBoolStatus == false)
            {
                this.StringSetupVpnu = StringExtensions.GetLocalizedString("DOWNLOAD_VPN_UNLIMITED");
                this.VpnuColour = "#FFD54F";
            }
            else
            {
                this.StringSetupVpnu = StringExtensions.GetLocalizedString("DOWNLOAD_VPN_UNLIMITED_DONE");
                this.VpnuColour = "#53C22B";
            }

            // Reflects the state after any toggle, since DashBoardEnableClick calls this method
            // after changing the flag.
            if (this.IsDashBoardEnable)
            {
                this.StringExtendedProtection = StringExtensions.GetLocalizedString("ENABLE_EXTENDED_PROTECTION_DONE");
                this.ExtendedColour = "#53C22B";
            }
            else
            {
                this.StringExtendedProtection = StringExtensions.GetLocalizedString("ENABLE_EXTENDED_PROTECTION");
                this.ExtendedColour = "#FFD54F";
            }

            if (this.MobileBoolStatus)
            {
                this.StringSetupMobile = StringExtensions.GetLocalizedString("SETUP_PSW_ON_MOBILE_DONE");
                this.MobileColour = "#53C22B";
            }
            else
            {
                this.StringSetupMobile = StringExtensions.GetLocalizedString("SETUP_PSW_ON_MOBILE");
                this.MobileColour = "#FFD54F";
            }
        }

        /// <summary>
        /// Sets VPNUnlimitedBoolStatus from the helper's installed check; any exception counts as
        /// not installed. The speedometer does not read the new value until it is next recomputed.
        /// </summary>
        public async Task CheckInstalledAppAsync()
        {
            try
            {
                // The helper receives both the URI scheme stored in vpnuUri and a package
                // identifier string.
                this.VPNUnlimitedBoolStatus = await Helpers.Win7Hepler.CheckInstaledApp(this.vpnuUri, "89E2DF08.VPNUnlimited-SecurePrivateInternetConnect_6bkczb78q4msy");
            }
            catch (Exception e)
            {
                this.VPNUnlimitedBoolStatus = false;
            }
        }


        /// <summary>
        /// Does nothing when the app is already detected. Otherwise it opens a store page through
        /// the helper, picking between a store protocol link and a web link according to
        /// Win7Hepler.GetOS(). Exceptions are caught and the status is not re-checked afterwards.
        /// </summary>
        public async Task DownloadToAppAsync()
        {
            try
            {
                if (this.VPNUnlimitedBoolStatus == false)
                {
                    // A true result from GetOS selects the store protocol link; any other result
                    // selects the web page.
                    if (Helpers.Win7Hepler.GetOS() == true)
                    {
                        Helpers.Win7Hepler.LaunhcUriFromHelper(new System.Uri("ms-windows-store://pdp/?ProductId=9nrqblr605rg"));
                    }
                    else
                    {
                        Helpers.Win7Hepler.LaunhcUriFromHelper(new System.Uri("https://apps.microsoft.com/store/detail/vpn-unlimited%C2%AE/9NRQBLR605RG?hl=en-us&gl=us"));
                    }
                }
            }
            catch (Exception e)
            {

            }


        }


    }
}
