/*
 * Drives the top-level shell: in response to messenger notifications it moves the shell between
 * the splash screen, master-password entry or creation, the main external navigation view and a
 * few other pages, and it copies two request-indicator services into bindable properties.
 * Initialize must run first, because it gives the shell's content host to the navigation service
 * and stores the overlay panel and blur effect that the blur handlers animate. The
 * isLoginNavigationInProgress flag is raised when logout starts and cleared by the login, trial
 * and registration handlers. While the flag is raised, time-lock and unlock requests are ignored,
 * so they cannot navigate over the login process.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Input;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.Views;
using GalaSoft.MvvmLight.Ioc;
using System.Windows;
using Environment = System.Environment;
using System.Windows.Interop;
using Process = System.Diagnostics.Process;
using ProcessStartInfo = System.Diagnostics.ProcessStartInfo;
using File = System.IO.File;
using System.Security.Cryptography;
using Microsoft.Win32;

namespace Passwarden.App.ViewModels
{
    public class ShellViewModel : ViewModelBase
    {
        IShellNavigationService shellNavigationService;
        IRequestUIService requestUIService;
        IBlurRequestUIService blurRequestUIService;
        IMessenger messenger;
        AccountService accountService;

        /// <summary>
        /// Set by Initialize. The blur start and end handlers animate it, so a blur message handled
        /// before Initialize would find it null.
        /// </summary>
        StackPanel blurOverlayContent;
        BlurEffect frameBlurEffect;

        IAuthService authService;

        ISettings settings;

        /// <summary>
        /// Only OnLogout sets this to true.
        /// </summary>
        bool isLoginNavigationInProgress;

        public string BlurOverlayRequestText
        {
            get => blurOverlayRequestText;
            set => Set(ref blurOverlayRequestText, value);
        }
        public bool IsRequesting
        {
            get => isRequesting;
            set => Set(ref isRequesting, value);
        }
        public bool IsBlurRequesting
        {
            get => isBlurRequesting;
            set => Set(ref isBlurRequesting, value);
        }
        public bool IsBlurOverlayBadRequest
        {
            get => isBlurOverlayBadRequest;
            set => Set(ref isBlurOverlayBadRequest, value);
        }

        /// <summary>
        /// The open pair fades the overlay from transparent to opaque and grows the frame blur
        /// radius from 0 to 20, both over 0.3 s. The close animations below run the same ranges
        /// backwards.
        /// </summary>
        DoubleAnimation openOpacityAnimation = new DoubleAnimation()
        {
            From = 0,
            To = 1,
            Duration = new Duration(TimeSpan.FromSeconds(0.3))
        };
        DoubleAnimation openBlurRadiusAnimation = new DoubleAnimation()
        {
            From = 0,
            To = 20,
            Duration = new Duration(TimeSpan.FromSeconds(0.3))
        };

        DoubleAnimation closeOpacityAnimation = new DoubleAnimation()
        {
            From = 1,
            To = 0,
            Duration = new Duration(TimeSpan.FromSeconds(0.3))
        };
        DoubleAnimation closeBlurRadiusAnimation = new DoubleAnimation()
        {
            From = 20,
            To = 0,
            Duration = new Duration(TimeSpan.FromSeconds(0.3))
        };

        private string blurOverlayRequestText;
        private bool isRequesting;
        private bool isBlurRequesting;
        private bool isBlurOverlayBadRequest;

        /// <summary>
        /// Stores the services and subscribes each handler to its message on the shared messenger.
        /// The saved "Theme" setting is read as an int and cast to the Theme enum.
        /// </summary>
        public ShellViewModel(IShellNavigationService shellNavigationService, IMessenger messenger, AccountService accountService, IRequestUIService requestUIService, IBlurRequestUIService blurRequestUIService, ISettings settings, IThemeService themeService, IAuthService authService)
        {
            this.shellNavigationService = shellNavigationService;
            this.requestUIService = requestUIService;
            this.blurRequestUIService = blurRequestUIService;
            this.accountService = accountService;
            this.authService = authService;
            this.settings = settings;

            this.messenger = messenger;
            messenger.Subscribe(AppMessages.LoggedIn, this, OnLoggedIn);
            messenger.Subscribe(AppMessages.Logout, this, OnLogout);
            messenger.Subscribe(AppMessages.Registered, this, OnRegistered);

            messenger.Subscribe(AppMessages.RequestUIUpdated, this, OnRequestUIUpdated);
            messenger.Subscribe(AppMessages.BlurScreenRequestUIStarted, this, OnBlurScreenRequestUIStarted);
            messenger.Subscribe(AppMessages.BlurScreenRequestUIUpdated, this, OnBlurScreenRequestUIUpdated);
            messenger.Subscribe(AppMessages.BlurScreenRequestUIEnded, this, OnBlurScreenRequestUIEnded);

            messenger.Subscribe(AppMessages.AppDeactivatingTimer, this, OnTimeLock);

            messenger.Subscribe(AppMessages.NavigateFromTrial, this, NavigateFromTrial);

            messenger.Subscribe(AppMessages.NavigateOnPurchases, this, OnPurchaseNavigate);

            themeService.Theme = (Theme)settings.Get<int>("Theme");

            // BrowseBack and BrowseForward are static WPF commands, so clearing their gestures
            // removes the default back and forward shortcuts (such as Alt+Left and the browser
            // keys) for every element in the app.
            NavigationCommands.BrowseBack.InputGestures.Clear();
            NavigationCommands.BrowseForward.InputGestures.Clear();
        }

        /// <summary>
        /// Clears the logout flag and opens master-password entry.
        /// </summary>
        void OnLoggedIn()
        {
            if (isLoginNavigationInProgress)
                isLoginNavigationInProgress = false;
            shellNavigationService.Navigate<MasterPassEnterViewModel>();
        }

        /// <summary>
        /// The blur overlay starts with empty text before the shell switches to the main navigation
        /// view. Login is broadcast after the switch.
        /// </summary>
        public void OnLogin()
        {
            if (isLoginNavigationInProgress)
                isLoginNavigationInProgress = false;
            blurRequestUIService.StartRequestUIUpdate("");

            shellNavigationService.Navigate<ExternalNavigationViewModel>();
            messenger.SendEx(AppMessages.Login);
        }

        /// <summary>
        /// Takes the same route as OnLogin, but the overlay starts after the Login broadcast. It
        /// then tells the onboarding service that the vaults are initialized and clears the
        /// account's IsWaitingForMaster flag.
        /// </summary>
        public void NavigateFromTrial()
        {
            if (isLoginNavigationInProgress)
                isLoginNavigationInProgress = false;

            shellNavigationService.Navigate<ExternalNavigationViewModel>();

            messenger.SendEx(AppMessages.Login);
            blurRequestUIService.StartRequestUIUpdate("");

            SimpleIoc.Default.GetInstance<IOnBoardingService>().OnVaultsInitialized();

            accountService.IsWaitingForMaster = false;
        }

        /// <summary>
        /// Handles NavigateOnPurchases, which the subscription-ended dialog's accept command sends.
        /// Both services are resolved from SimpleIoc at call time, and DialogsManager is set to
        /// report that no dialog is open.
        /// </summary>
        public async void OnPurchaseNavigate()
        {
            SimpleIoc.Default.GetInstance<IExternalNavigationService>().Navigate<PurchasesViewModel>();
            SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
        }
        /// <summary>
        /// The constructor subscribes no message to this, so callers invoke it directly.
        /// </summary>
        public async void OnFamilyNavigate()
        {
            shellNavigationService.Navigate<NotificationToFamilyViewModel>();
        }

        /// <summary>
        /// The flag is raised first so that a time lock or an unlock arriving during the login
        /// process is ignored. If the UAM onboarding has not been shown, the onboarding page is
        /// recorded as the last opened UAM page. The request indicator ends only after
        /// StartLoginProcess completes.
        /// </summary>
        async void OnLogout()
        {
            if (!isLoginNavigationInProgress)
                isLoginNavigationInProgress = true;

            if (!settings.Get<bool>("IsUAMOnBoardingShown", false))
                settings.Set("LastUAMOpenedPage", "UAM_WPF.OnBoardingPage");

            await authService.StartLoginProcess();

            await requestUIService.EndRequestUIUpdate();
        }

        /// <summary>
        /// After registration the shell opens master-password creation and ends the blur overlay.
        /// </summary>
        void OnRegistered()
        {
            if (isLoginNavigationInProgress)
                isLoginNavigationInProgress = false;
            shellNavigationService.Navigate<MasterPassCreationViewModel>();
            blurRequestUIService.EndRequestUIUpdate();
        }

        /// <summary>
        /// The bound property changes only when the service sends RequestUIUpdated.
        /// </summary>
        void OnRequestUIUpdated()
        {
            IsRequesting = requestUIService.IsRequesting;
        }
        /// <summary>
        /// Text and flag are copied before the fade-in starts, so the overlay already shows the
        /// current request while it appears.
        /// </summary>
        void OnBlurScreenRequestUIStarted()
        {
            BlurOverlayRequestText = blurRequestUIService.RequestText;
            IsBlurRequesting = blurRequestUIService.IsBlurRequesting;
            blurOverlayContent.BeginAnimation(UIElement.OpacityProperty, openOpacityAnimation);
            frameBlurEffect.BeginAnimation(BlurEffect.RadiusProperty, openBlurRadiusAnimation);
        }
        void OnBlurScreenRequestUIUpdated()
        {
            BlurOverlayRequestText = blurRequestUIService.RequestText;
            IsBlurRequesting = blurRequestUIService.IsBlurRequesting;
            IsBlurOverlayBadRequest = blurRequestUIService.IsBadRequest;
        }
        /// <summary>
        /// Unlike the start handler, this also copies IsBadRequest. The overlay then fades to
        /// opacity 0 and the frame blur returns to radius 0.
        /// </summary>
        void OnBlurScreenRequestUIEnded()
        {
            IsBlurRequesting = blurRequestUIService.IsBlurRequesting;
            BlurOverlayRequestText = blurRequestUIService.RequestText;
            IsBlurOverlayBadRequest = blurRequestUIService.IsBadRequest;
            blurOverlayContent.BeginAnimation(UIElement.OpacityProperty, closeOpacityAnimation);
            frameBlurEffect.BeginAnimation(BlurEffect.RadiusProperty, closeBlurRadiusAnimation);
        }

        /// <summary>
        /// Handles AppDeactivatingTimer by locking back to master-password entry, unless a logout
        /// has started the login process.
        /// </summary>
        void OnTimeLock()
        {
            if(isLoginNavigationInProgress)
                return;

            shellNavigationService.Navigate<MasterPassEnterViewModel>();
            requestUIService.EndRequestUIUpdate();
        }

        /// <summary>
        /// Public counterpart for unlocking. It is also skipped while login navigation is in
        /// progress.
        /// </summary>
        public void OnAppUnlock()
        {
            if (isLoginNavigationInProgress)
                return;

            shellNavigationService.Navigate<ExternalNavigationViewModel>();
        }

        /// <summary>
        /// The splash screen shows while StartLoginProcess runs. The finally block checks for an
        /// update even if starting the login throws, and it shows the update dialog when one
        /// exists; any such exception then still propagates to the caller.
        /// </summary>
        public async Task Initialize(ContentControl shellContentControl, StackPanel blurOverlayContent, BlurEffect frameBlurEffect)
        {
            try
            {
                shellNavigationService.Initialize(shellContentControl);
                this.blurOverlayContent = blurOverlayContent;
                this.frameBlurEffect = frameBlurEffect;

                if (!settings.Get<bool>("IsUAMOnBoardingShown", false))
                    settings.Set("LastUAMOpenedPage", "UAM_WPF.OnBoardingPage");
                shellNavigationService.Navigate<Views.SplashScreen>();
                await authService.StartLoginProcess();
            }
            finally
            {
                var updateService = SimpleIoc.Default.GetInstance<IUpdateService>();
                if (await updateService.CheckIsUpdateExist())
                {
                    await updateService.ShowUpdateDialog();
                }
            }
        }

        /// <summary>
        /// Expression-bodied, so each read builds a new command. The blur overlay is ended before
        /// the account logout is awaited.
        /// </summary>
        public RelayCommand LogoutCommand => new RelayCommand(async () =>
        {
            blurRequestUIService.EndRequestUIUpdate();
            await accountService.LogoutAsync();
        });
        /// <summary>
        /// Also rebuilt on each read. The overlay is updated with null text and true before
        /// RetryAction runs. When no RetryAction is set, only the update happens.
        /// </summary>
        public RelayCommand RetryCommand => new RelayCommand(() =>
        {
            blurRequestUIService.UpdateRequestUIUpdate(null, true);
            blurRequestUIService.RetryAction?.Invoke();
        });

    }
}
