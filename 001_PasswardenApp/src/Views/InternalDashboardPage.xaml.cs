/*
 * Code-behind for the internal dashboard page, which wires the view model's ticket,
 * action-required and safe-password collections into its list views and keeps the dark-web monitor
 * block in step with the extended-protection flag. Loaded and Unloaded form a pair guarded by
 * isLoaded. Loaded subscribes to the problem-count event, sets the dashboard navigation icon for
 * the light theme and refreshes the view model. Unloaded reverses the subscription and the icon. A
 * click on the dashboard block sends unpaid users to purchases. Paid users get a confirmation
 * dialog, after which the flag is toggled through the view model and saved under the same settings
 * key the constructor reads.
 */
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using GalaSoft.MvvmLight.Ioc;

namespace Passwarden.App.Views
{
    public partial class InternalDashboardPage : UserControl
    {
        /// <summary>
        /// Read from DataContext after InitializeComponent. If it is not an
        /// InternalDashboardViewModel this is null and the constructor throws on the next use.
        /// </summary>
        private readonly InternalDashboardViewModel viewModel;

        /// <summary>
        /// This and the other static services are resolved from SimpleIoc once, when the type is
        /// first used, and are shared by every page instance, so they must be registered before the
        /// first page is created.
        /// </summary>
        private static readonly IThemeService themeService = SimpleIoc.Default.GetInstance<IThemeService>();

        /// <summary>
        /// True only after a Loaded pass has run to its end. It stops repeated Loaded events from
        /// wiring handlers twice and tells Unloaded whether there is anything to undo.
        /// </summary>
        private bool isLoaded = false;

        private static readonly OSActionInterceptor oSActionInterceptor = SimpleIoc.Default.GetInstance<OSActionInterceptor>();

        private static ISettings settings = SimpleIoc.Default.GetInstance<ISettings>();

        private static AccountService accountService = SimpleIoc.Default.GetInstance<AccountService>();

        public InternalDashboardPage()
        {
            InitializeComponent();

            this.viewModel = this.DataContext as InternalDashboardViewModel;
            // The extended protection flag is read from local settings with false as default, so a
            // fresh install starts with the dashboard disabled. The setting is the machine's: it
            // holds only for a paid account, as when it is switched on.
            this.viewModel.IsDashBoardEnable = settings.Get<bool>("dashboardenable", false) && (accountService.AccountStatus?.IsPaidUser ?? false);
        }

        private Binding binding;

        /// <summary>
        /// Handler for DarkWebPromlemsCountChanged; it copies the view model's current visibility
        /// onto the monitor border.
        /// </summary>
        private void ChangeDarkWebMonitorVisibility()
        {
            this.DarkWebMonitorBorder.Visibility = this.viewModel.DarkWebVisibility;
        }

        /// <summary>
        /// Returns without doing anything when already loaded or when OSActionInterceptor reports
        /// Locked. isLoaded stays false in that case, so a later Loaded event runs the whole setup.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded == true)
                return;

            if (oSActionInterceptor.Locked == true)
                return;

            if (this.viewModel.IsDashBoardEnable == false)
                viewModel.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_TEXT");
            else
                viewModel.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");

            // Change nav dashboard icon
            try
            {
                // In the light theme the second navigation option (index 1) gets the light
                // dashboard icon and a dark foreground. Any failure here, such as fewer than two
                // options or an item that is not an ExternalNavigationItem, is swallowed so it
                // cannot stop the rest of the load.
                if (themeService.Theme == Theme.Light)
                {
                    var externalNavigatorVm = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

                    ((externalNavigatorVm.OptionsItemsSource[1]) as ExternalNavigationItem).SideIconKey =
                        "DashboardSideIconLight";
                    ((externalNavigatorVm.OptionsItemsSource[1]) as ExternalNavigationItem).Foreground =
                        new SolidColorBrush((Color) ColorConverter.ConvertFromString("#404465"));
                }
            }
            catch (Exception)
            {
            }

            // The visibility is set once now and then kept current through the event; Unloaded
            // removes the same handler.
            this.DarkWebMonitorBorder.Visibility = this.viewModel.DarkWebVisibility;
            this.viewModel.DarkWebPromlemsCountChanged += ChangeDarkWebMonitorVisibility;

            this.TicketsListView.ItemsSource = viewModel.TicketsCollection;
            // Each item's hover foreground and background are reset with PLINQ before the
            // collections are bound, so no item keeps a hover colour from an earlier visit.
            this.viewModel.Action_Required.AsParallel().ForAll(i => i.SecurityGuruOnMouseForegroundColor = i.GetForegroundColor());
            this.viewModel.Safe_Passwords.AsParallel().ForAll(i => i.SecurityGuruOnMouseForegroundColor = i.GetForegroundColor());

            this.viewModel.Action_Required.AsParallel().ForAll(i => i.SecurityGuruOnMouseBackgroundColor = "");
            this.viewModel.Safe_Passwords.AsParallel().ForAll(i => i.SecurityGuruOnMouseBackgroundColor = "");
            this.ActionListView.ItemsSource = viewModel.Action_Required;
            this.SafeListView.ItemsSource = viewModel.Safe_Passwords;

            // Collapses the navigation animation on entry; Border_MouseUp sends ExpandAnimation
            // when it leaves for the problems view.
            this.viewModel.messenger.SendEx(AppMessages.CollapseAnimation);

            // isLoaded becomes true only if CheckSecurityGuru, Refresh and the other steps all
            // succeed. Any exception is swallowed and leaves the page unmarked, so the next Loaded
            // event retries.
            try
            {
                AnimateProgress();

                this.viewModel.CheckSecurityGuru();
                this.viewModel.IsNavigated = true;
                this.viewModel.Refresh();
                this.viewModel.SecurityGuruOnMouseColor = "";
                this.isLoaded = true;
            }
            catch (Exception)
            {
                // ignored
            }
        }

        /// <summary>
        /// Acts only after a completed load. It clears IsNavigated, removes the count handler and,
        /// in the light theme, restores the default dashboard icon and a white foreground on the
        /// same navigation item Loaded changed.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                this.viewModel.IsNavigated = false;

                this.isLoaded = false;

                this.viewModel.DarkWebPromlemsCountChanged -=
                    (ChangeDarkWebMonitorVisibility);

                try
                {
                    if (themeService.Theme == Theme.Light)
                    {
                        var externalNavigatorVm = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

                        ((externalNavigatorVm.OptionsItemsSource[1]) as ExternalNavigationItem).SideIconKey =
                            "DashboardSideIcon";
                        ((externalNavigatorVm.OptionsItemsSource[1]) as ExternalNavigationItem).Foreground =
                            new SolidColorBrush(Colors.White);
                    }
                }
                catch (Exception)
                {
                }
            } 
        }

        private async void AnimateProgress()
        {
            if (VisualTreeHelper.GetChild(TicketsListView, 0) is Decorator border)
            {
                var ProgressView = border.FindVisualChild<ListView>("TicketProgressBar");
            }
        }

        /// <summary>
        /// Does nothing once extended protection is enabled. An unpaid account is sent to
        /// purchases. A paid account is asked to confirm, and only a true dialog result enables it.
        /// AccountStatus is read here without a null check, so a missing status throws and is
        /// swallowed by the catch.
        /// </summary>
        private async void DashBoardBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                if (viewModel.IsDashBoardEnable == false)
                {
                    if (accountService.AccountStatus.IsPaidUser == false)
                    {
                        this.viewModel.messenger.SendEx(AppMessages.NavigateOnPurchases);

                        return;
                    }

                    ModalDialog infoDialog = new ModalDialog(
                        StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TITLE"),
                        StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TEXT"),
                        StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_BUTTON"),
                        false,
                        StringExtensions.GetLocalizedString("CANCEL"),
                        "/Resources/passwarden_master_pass_logo.png"
                    );

                    await infoDialog.ShowAsync();

                    if (infoDialog.ResultObject.Result == true)
                    {
                        viewModel.DashBoardEnableClick();
                        
                        // Saved after DashBoardEnableClick so the stored value is the view model's
                        // resulting state, which the constructor reads back on the next page
                        // creation.
                        settings.Set("dashboardenable", viewModel.IsDashBoardEnable, true, false);

                        viewModel.DarkWebMonitorString =
                            StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");

                        viewModel.Refresh();

                        // The text is chosen again from the flag as it stands after Refresh, so it
                        // reads as not enabled if the flag ended up false.
                        if (viewModel.IsDashBoardEnable == false)
                            viewModel.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_TEXT");
                        else
                            viewModel.DarkWebMonitorString =
                                StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Opens the iOS download page only while the mobile app status is false.
        /// </summary>
        private async void MobileBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (viewModel.MobileBoolStatus == false)
            {
                Win7Hepler.LaunhcUriFromHelper(new Uri("https://www.vendor.example/passwarden/downloads/ios?download=appstore"));
            }
        }

        /// <summary>
        /// Opens the problem list filtered to DarkWebMonitor only when extended protection is
        /// enabled.
        /// </summary>
        private void Border_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.viewModel.IsDashBoardEnable == true)
            {
                this.viewModel.externalNavigationService.Navigate<SelectedProblemsViewModel>(Helpers.DashBoard.ProblemType.DarkWebMonitor);

                this.viewModel.messenger.SendEx(AppMessages.ExpandAnimation);
            }
        }

        /// <summary>
        /// Starts the app download only while VPNUnlimitedBoolStatus is false.
        /// </summary>
        private async void VPNUBlock_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            if (this.viewModel.VPNUnlimitedBoolStatus == false)
            {
                await viewModel.DownloadToAppAsync();
            }
        }

        /// <summary>
        /// Same steps as the MouseButtonEventArgs overload above, for handlers typed with
        /// RoutedEventArgs; a change to one must be made in both.
        /// </summary>
        private async void DashBoardBlock_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            try
            {
                if (viewModel.IsDashBoardEnable == false)
                {
                    if (accountService.AccountStatus.IsPaidUser == false)
                    {
                        this.viewModel.messenger.SendEx(AppMessages.NavigateOnPurchases);

                        return;
                    }

                    ModalDialog infoDialog = new ModalDialog(
                        StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TITLE"),
                        StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_TEXT"),
                        StringExtensions.GetLocalizedString("EXTENDED_PROTECTION_DIALOG_BUTTON"),
                        false,
                        StringExtensions.GetLocalizedString("CANCEL"),
                        "/Resources/passwarden_master_pass_logo.png"
                    );

                    await infoDialog.ShowAsync();

                    if (infoDialog.ResultObject.Result == true)
                    {
                        viewModel.DashBoardEnableClick();

                        settings.Set("dashboardenable", viewModel.IsDashBoardEnable, true, false);

                        viewModel.DarkWebMonitorString =
                            StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");

                        viewModel.Refresh();

                        if (viewModel.IsDashBoardEnable == false)
                            viewModel.DarkWebMonitorString = StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_TEXT");
                        else
                            viewModel.DarkWebMonitorString =
                                StringExtensions.GetLocalizedString("DARK_WEB_MONITOR_ISSUES_FOUND");
                    }
                }
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// Restores the text colour through a resource reference to BlackToWhite, so it follows
        /// theme changes again after Guru_MouseEnter set a fixed white brush. A sender that is not
        /// a Button gives null, and the resulting exception is swallowed.
        /// </summary>
        private void Guru_MouseLeave(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Button).FindChild<TextBlock>().SetResourceReference(TextBlock.ForegroundProperty, "BlackToWhite");
            }
            catch (Exception)
            {
            }
        }

        private void Guru_MouseEnter(object sender, MouseEventArgs e)
        {
            try
            {
                (sender as Button).FindChild<TextBlock>().Foreground =
                    new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Black for Light and for any theme not listed, white for Dark.
        /// </summary>
        public string GetForegroundColor()
        {
            switch (themeService.Theme)
            {
                case Theme.Light:
                    return "#000000";
                case Theme.Dark:
                    return "#FFFFFF";
                default:
                    return "#000000";
            }
        }
    }
}
