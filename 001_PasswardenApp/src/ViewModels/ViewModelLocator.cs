/*
 * Makes the MVVM Light SimpleIoc container the global service locator and registers each page view
 * model together with the view type that navigation maps it to. Shell-level pages are configured
 * on IShellNavigationService and in-app pages on IExternalNavigationService, and the in-app ones
 * are created at registration. Both navigation services are resolved from the container inside the
 * register helpers, so they must already be resolvable when this constructor runs. Every property
 * resolves from the locator on each access, so XAML bindings receive the container's instance for
 * that type.
 */
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Views;

namespace Passwarden.App.ViewModels
{
    public class ViewModelLocator : PropertyChangedBase
    {
        public ViewModelLocator()
        {
            // Must run first: every GetInstance below, including those inside RegisterShell and
            // RegisterExternal, goes through this provider.
            ServiceLocator.SetLocatorProvider(() => SimpleIoc.Default);

            // View Models
            SimpleIoc.Default.Register<ShellViewModel>();
            // SplashScreen is given as both the view model type and the view type.
            RegisterShell<Views.SplashScreen, Views.SplashScreen>();
            RegisterShell<ExternalNavigationViewModel, ExternalNavigationPage>();
            RegisterShell<MasterPassEnterViewModel, MasterPassEnterPage>();
            RegisterShell<MasterPassCreationViewModel, MasterPassCreationPage>();
            RegisterShell<MasterPassRecoveryViewModel, MasterPassRecoveryPage>();
            RegisterShell<TrialPageViewModel, TrialPage>();
            RegisterShell<DevicesOverflowPageViewModel, DevicesOverflowPage>();
            RegisterShell<NotificationToFamilyViewModel, NotificationToFamilyPage>();

            // Passing true builds each view model now, running its constructor while the locator
            // is being constructed.
            RegisterExternal<NotificationsViewModel, NotificationsPage>(true);
            RegisterExternal<PurchasesViewModel, PurchasesPage>(true);
            RegisterExternal<InternalDashboardViewModel, InternalDashboardPage>(true);
            RegisterExternal<TrashViewModel, TrashPage>(true);
            RegisterExternal<SettingsViewModel, SettingsPage>(true);
            RegisterExternal<SelectedProblemsViewModel, SelectedProblemsPage>(true);
        }

        /// <summary>
        /// SimpleIoc's parameterless GetInstance returns one cached instance per type, so repeated
        /// bindings share the same view model.
        /// </summary>
        public ShellViewModel ShellViewModel => ServiceLocator.Current.GetInstance<ShellViewModel>();
        public ExternalNavigationViewModel ExternalNavigationViewModel => ServiceLocator.Current.GetInstance<ExternalNavigationViewModel>();
        public MasterPassEnterViewModel MasterPassEnterViewModel => ServiceLocator.Current.GetInstance<MasterPassEnterViewModel>();
        public MasterPassCreationViewModel MasterPassCreationViewModel => ServiceLocator.Current.GetInstance<MasterPassCreationViewModel>();
        public MasterPassRecoveryViewModel MasterPassRecoveryViewModel => ServiceLocator.Current.GetInstance<MasterPassRecoveryViewModel>();
        public NotificationsViewModel NotificationsViewModel => ServiceLocator.Current.GetInstance<NotificationsViewModel>();
        public PurchasesViewModel PurchasesViewModel => ServiceLocator.Current.GetInstance<PurchasesViewModel>();
        public TrashViewModel TrashViewModel => ServiceLocator.Current.GetInstance<TrashViewModel>();
        public SettingsViewModel SettingsViewModel => ServiceLocator.Current.GetInstance<SettingsViewModel>();
        public TrialPageViewModel TrialPageViewModel => ServiceLocator.Current.GetInstance<TrialPageViewModel>();
        public DevicesOverflowPageViewModel DevicesOverflowPageViewModel => ServiceLocator.Current.GetInstance<DevicesOverflowPageViewModel>();
        public NotificationToFamilyViewModel NotificationToFamilyViewModel => ServiceLocator.Current.GetInstance<NotificationToFamilyViewModel>();
        public InternalDashboardViewModel InternalDashboardViewModel => ServiceLocator.Current.GetInstance<InternalDashboardViewModel>();

        
        public IExternalNavigationService ExternalNavigationService => ServiceLocator.Current.GetInstance<IExternalNavigationService>();
        public IShellNavigationService ShellNavigationService => ServiceLocator.Current.GetInstance<IShellNavigationService>();


        public SelectedProblemsViewModel SelectedProblemsViewModel => ServiceLocator.Current.GetInstance<SelectedProblemsViewModel>();
        public InstallWebView2DialogViewModel InstallWebView2DialogViewModel => ServiceLocator.Current.GetInstance<InstallWebView2DialogViewModel>();


        public static void Cleanup()
        {
        }

        /// <summary>
        /// Registers VM in the container and maps its type to view type V; V is used only as a
        /// Type, so it needs no constraint.
        /// </summary>
        public void RegisterShell<VM, V>(bool createInstanceImmediately = false)
            where VM : class
        {
            SimpleIoc.Default.Register<VM>(createInstanceImmediately);
            ShellNavigationService.Configure(typeof(VM), typeof(V));
        }

        /// <summary>
        /// Same pairing as RegisterShell, but configured on the external navigation service.
        /// </summary>
        public void RegisterExternal<VM, V>(bool createInstanceImmediately = false)
            where VM : class
        {
            SimpleIoc.Default.Register<VM>(createInstanceImmediately);
            ExternalNavigationService.Configure(typeof(VM), typeof(V));
        }
    }
}
