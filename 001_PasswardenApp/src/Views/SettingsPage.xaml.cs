/*
 * Hosts the settings sections in an InternalNavigationView whose items live on SettingsViewModel.
 * The constructor subscribes to shell part changes and to external navigation. When a navigation
 * lands on this page, ExternalNavigated builds the items if they were cleared and picks a section
 * from ExtraData or from the last title kept in a static field.
 * NavigationView_BeforeSelectionChanged turns some items into actions and cancels their selection,
 * while an ordinary item becomes the remembered title. Loaded and Unloaded swap the icon and text
 * colour of options item index 3 in the dark theme.
 */
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interakční logika pro SettingsPage.xaml
    /// </summary>
    public partial class SettingsPage : UserControl
    {
        /// <summary>
        /// This is static so the last chosen section survives when this page is dropped and a new
        /// one is built. It starts at the localized security title.
        /// </summary>
        private static string selectedTitleBeforeLock = StringExtensions.GetLocalizedString("SECURITY_SETTINGS");
        SettingsViewModel viewModel;
        IThemeService themeService = SimpleIoc.Default.GetInstance<IThemeService>();
        public SettingsPage()
        {
            this.InitializeComponent();
            SimpleIoc.Default.GetInstance<IShellNavigationService>().BeforePartChanged += SettingsBeforePartChanged;
            SimpleIoc.Default.GetInstance<IExternalNavigationService>().Navigated += ExternalNavigated;
            // This relies on DataContext being a SettingsViewModel once InitializeComponent has
            // run. The view model is handed NavigationView so it can reach the control.
            this.viewModel = this.DataContext as SettingsViewModel;
            this.viewModel.NavigationView = NavigationView;
        }

        private void SettingsBeforePartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            // Leaving the external part detaches both handlers, clears the items and drops this
            // page, so the next visit builds a new page whose ExternalNavigated rebuilds the list.
            if(prevPart == ShellNavigationPart.External)
            {
                SimpleIoc.Default.GetInstance<IShellNavigationService>().BeforePartChanged -= SettingsBeforePartChanged;
                SimpleIoc.Default.GetInstance<IExternalNavigationService>().Navigated -= ExternalNavigated;
                SimpleIoc.Default.GetInstance<IExternalNavigationService>().ClearPageFromDictionary<SettingsViewModel>();
                viewModel.ItemsSource = null;
            }
        }

        private void ExternalNavigated(CustomNavigationArgs e)
        {
            // Navigated fires for every external navigation, so only a navigation whose content is
            // this page is handled.
            if (e.Content == this)
            {
                // Items are null on the first visit and after SettingsBeforePartChanged has
                // cleared them.
                if(viewModel.ItemsSource == null)
                {
                    viewModel.InitItemsSource();
                }
                if(e.ExtraData as string == "security")
                {
                    NavigationView.SelectedItem = viewModel.ItemsSource.FirstOrDefault(cur => cur.Title == StringExtensions.GetLocalizedString("SECURITY_SETTINGS"));
                    return;
                }
                if (e.ExtraData as string == "account")
                {
                    NavigationView.SelectedItem = viewModel.ItemsSource.FirstOrDefault(cur => cur.Title == StringExtensions.GetLocalizedString("ACCOUNT_SETTINGS"));
                    return;
                }
                // A remembered MANAGE_FAMILY title is not restored; the first item is chosen
                // instead. Any other title is looked up, and a title with no match leaves
                // SelectedItem null.
                if(selectedTitleBeforeLock == StringExtensions.GetLocalizedString("MANAGE_FAMILY"))
                {
                    NavigationView.SelectedItem = viewModel.ItemsSource.FirstOrDefault();
                    return;
                }
                NavigationView.SelectedItem = viewModel.ItemsSource.FirstOrDefault(cur => cur.Title == selectedTitleBeforeLock);
            }
        }


        /// <summary>
        /// Returning true lets the selection move to newSelected, and false keeps the current one.
        /// Action items run their work and return false, so they do not stay selected. Only a title
        /// that reaches the end is remembered for the next visit.
        /// </summary>
        private async Task<bool> NavigationView_BeforeSelectionChanged(InternalNavigationItem newSelected)
        {
            if (viewModel == null || viewModel.ItemsSource == null)
            {
                return false;
            }
            if (newSelected.Title == StringExtensions.GetLocalizedString("SETTINGS_ONBOARDING_TITLE"))
            {
                await viewModel.StartOnBoardingAgain();
                return false;
            }
            else if (newSelected.Title == StringExtensions.GetLocalizedString("CONTACT_SUPPORT"))
            {
                await viewModel.SendSupportMail();
                return false;
            }
            else if(newSelected.Title == StringExtensions.GetLocalizedString("MANAGE_FAMILY"))
            {
                // Personal subscribers are sent to the purchases page and the options item
                // selection is cleared. Family and any other subscription type fall through and
                // select the section as usual.
                var accService = SimpleIoc.Default.GetInstance<AccountService>();
                var plan = accService.CurrentUserSubscriptionType;
                if(accService.CurrentUserSubscriptionType == SubscriptionType.Personal)
                {
                    SimpleIoc.Default.GetInstance<IExternalNavigationService>().Navigate<PurchasesViewModel>();
                    SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>().SelectedOptionsItem = null;
                    return false;
                }
                else if(accService.CurrentUserSubscriptionType == SubscriptionType.Family)
                {

                }
            }
            else if(newSelected.Title == StringExtensions.GetLocalizedString("RATE_US"))
            {
                await SimpleIoc.Default.GetInstance<RateUsService>().ShowRateUsInternalDialog();
                return false;
            }
            selectedTitleBeforeLock = newSelected.Title;
            return true;
        }

        /// <summary>
        /// In the dark theme this puts back SettingsSideIcon and a white foreground on options item
        /// index 3. Any exception is caught and ignored, such as a list shorter than four items or
        /// an item that is not an ExternalNavigationItem.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (themeService.Theme == Theme.Dark)
                {
                    var vm = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                    (vm.OptionsItemsSource[3] as ExternalNavigationItem).SideIconKey = "SettingsSideIcon";
                    (vm.OptionsItemsSource[3] as ExternalNavigationItem).Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
                }
            }
            catch (System.Exception)
            {
            }
        }

        /// <summary>
        /// This is the counterpart of UserControl_Unloaded. While this page is shown in the dark
        /// theme, options item index 3 gets SettingsSideIconLight and a fixed colour, and
        /// exceptions are swallowed the same way.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (themeService.Theme == Theme.Dark)
                {
                    var vm = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();
                    (vm.OptionsItemsSource[3] as ExternalNavigationItem).SideIconKey = "SettingsSideIconLight";
                    (vm.OptionsItemsSource[3] as ExternalNavigationItem).Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#404465"));
                }
            }
            catch (System.Exception)
            {
            }
        }
    }
}
