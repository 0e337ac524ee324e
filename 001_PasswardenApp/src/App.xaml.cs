/*
 * Starts the desktop app: the constructor fills the MvvmLight SimpleIoc container, and OnStartup
 * then opens the window and tray icon. InitializeServiceLocator goes first because the settings it
 * loads feed logging, the server address and the saved rotator state. The REST stack is layered
 * through "imp"-keyed registrations: a RestClientDecorator wraps the inner client together with
 * RotatorImpl, and RpcServiceDecorator sits on top. OnStartup returns early on a "from_toast"
 * argument; otherwise a single-instance guard creates the shell window. A tray icon then toggles
 * between minimizing and restoring that window.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using MetroLog;
using Passwarden.App.AppServices;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers;
using Passwarden.App.Views;
using RpcBase.Client;
using RpcClient.Rpc;
using RpcClient.Rpc.Extended;
using RpcClient.Rpc.RequestBuilding;
using RpcClientExtended.Stores;
using System;
using System.Diagnostics;
using System.Net;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using Application = System.Windows.Application;
using MenuItem = System.Windows.Forms.MenuItem;
using Windows.Security.Credentials;
using Windows.Storage.Streams;
using Passwarden.App.Properties;

namespace Passwarden.App
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private static ILogger Logger
        {
            // Each read asks the default log manager again for an App-typed logger rather than
            // caching one.
            get { return LogManagerFactory.DefaultLogManager.GetLogger<App>(); }
        }

        public Uri UriSource { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            // Only the first argument is checked, so "from_toast" placed later in the list still
            // leads to a normal launch.
            if (e.Args.Length > 0 && e.Args[0] == "from_toast")
            {
                // Silent launch from toast: don't create window, just return.
                return;
            }

            // appGuid is the identity that SingleInstance keys on, so every launch of this app
            // shares it.
            var si = new SingleInstance(appGuid);
            si.ArgsRecieved += si_ArgsRecieved;
            // The factory shows ShellPage and returns MainWindow; in WPF the first window created
            // becomes Application.MainWindow when none is set, so this returns the shell.
            si.Run(() =>
            {
                var shellPage = new ShellPage();
                shellPage.Show();
                return MainWindow;
            }, e.Args);

            // A failure to build the tray icon is swallowed, so startup still completes without
            // one.
            try
            {
                var notifyIcon = new System.Windows.Forms.NotifyIcon();
                var icon = Passwarden.App.Properties.Resources.windowsPreviewIcon;
                notifyIcon.Icon = icon;
                notifyIcon.Visible = true;
                // wire-up events
                notifyIcon.MouseClick += new MouseEventHandler(NotifyIcon_MouseDoubleClick);
            }
            catch (Exception)
            {
                // ignored
            }
        }

        private void si_ArgsRecieved(string[] args)
        {
        }

        protected override void OnActivated(System.EventArgs e)
        {
        }

        public App()
        {
            // Must run before the registrations below, because settings, logging and the RPC/REST
            // chain they rely on are set up there.
            InitializeServiceLocator();

            // Passing true makes SimpleIoc build the instance at registration, so its constructor
            // runs here during App construction rather than on first use.
            SimpleIoc.Default.Register<ToastService>(true);
            SimpleIoc.Default.Register<IRequestUIService, RequestUIService>();
            SimpleIoc.Default.Register<AccountService>();
            SimpleIoc.Default.Register<IVaultsService, VaultsService>();
            SimpleIoc.Default.Register<IManageFamilyService, ManageFamilyService>();
            SimpleIoc.Default.Register<ISimpleCategoryService, SimpleCategoryService>();
            SimpleIoc.Default.Register<IThemeService, ThemeService>();
            SimpleIoc.Default.Register<INotificationService, NotificationService>();
            SimpleIoc.Default.Register<IMailingService, MailingService>();
            SimpleIoc.Default.Register<OSActionInterceptor>(true);
            SimpleIoc.Default.Register<SSEService>(true);
            SimpleIoc.Default.Register<SyncService>();
            SimpleIoc.Default.Register<StorageService>();
            SimpleIoc.Default.Register<ITrialService, TrialService>();
            SimpleIoc.Default.Register<CryptoService>();
            SimpleIoc.Default.Register<IUpdateService, UpdateService>();
            SimpleIoc.Default.Register<IAuthService, AuthService>();
            SimpleIoc.Default.Register<PurchasesService>();
            SimpleIoc.Default.Register<IBlurRequestUIService, BlurRequestUIService>();
            SimpleIoc.Default.Register<IOnBoardingService, OnBoardingService>(true);
            // If eager creation of DialogsManager throws, the exception is caught, so the
            // remaining registrations still run.
            try
            {
                SimpleIoc.Default.Register<DialogsManager>(true);
            }
            catch (Exception)
            {
                Debugger.Break();
            }
            SimpleIoc.Default.Register<ICountersService, CountersService>();
            SimpleIoc.Default.Register<RateUsService>();
            SimpleIoc.Default.Register<IGuestAccountHelper, GuestAccountHelperSA>();
            SimpleIoc.Default.Register<RpcIdentityStore>();
            SimpleIoc.Default.Register<MemoryService>(true);

            // AppSecret is assigned before ClientRpcModule.Register runs below.
            ClientRpcModule.AppSecret = "YOUR_APP_SECRET";

            ClientRpcModule.Register(SimpleIoc.Default);
            // DispatcherHelper records the dispatcher of the current thread, which is the UI
            // thread while App is being constructed.
            DispatcherHelper.Initialize();
            DispatcherUnhandledException +=
                App_DispatcherUnhandledException;
            // These ServicePointManager settings are process-wide, so every
            // ServicePointManager-managed connection the app opens afterwards uses TLS 1.2.
            ServicePointManager.Expect100Continue = true;
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
        }

        private static void InitializeServiceLocator()
        {
            SimpleIoc.Default.Register<ISettings, AppServices.Settings>();
            // Settings are resolved and loaded right away, because the logging setup and the
            // server URL code below read them within this same method.
            ISettings settings = SimpleIoc.Default.GetInstance<ISettings>();
            settings.LoadCommon();
            try
            {
                // A logging setup failure is ignored so the container is still filled.
                LoggingSettings.Initialize(settings);
            }
            catch (Exception)
            {
                // ignored
            }

            RestClientErrorHandling.Register();
            RestClientLogRegister.Register();
            RestClientLogRegister.LogOnlyUrls = true;

            SimpleIoc.Default.Register<IDeviceInfo, DeviceInfoProvider>();
            SimpleIoc.Default.Register<IUserInfo, UserInfoProvider>();
            SimpleIoc.Default.Register<IApplicationInfo, ApplicationInfoProvider>();
            SimpleIoc.Default.Register<IRestClientInfoProvider, RestClientInfoProviderAdapter>();
            SimpleIoc.Default.Register<IRequestBuilder, RequestBuilder>();
            SimpleIoc.Default.Register<IRpcServiceLocalizer, RpcLocalizer>();
            SimpleIoc.Default.Register<AesEncoder>();
            // SimpleIoc caches one instance per type, so IAesEncoder and IRotatorDecoder both
            // resolve to the same AesEncoder.
            SimpleIoc.Default.Register<IAesEncoder>(() => SimpleIoc.Default.GetInstance<AesEncoder>());
            SimpleIoc.Default.Register<IRotatorDecoder>(() => SimpleIoc.Default.GetInstance<AesEncoder>());

            // "ServerUrl" (unset by default) moves every server address, icons and the device page
            // included, to one root.
            var serverUrl = settings.Get<string>("ServerUrl");
            // With "ServerUrl" set to "root/", TrimEnd keeps a single slash and ManageDevicesUrl
            // becomes "root/manage-devices"; "root" without a slash gives the same result.
            if (!string.IsNullOrEmpty(serverUrl))
            {
                Favicon.FaviconService.SetServerUrl(serverUrl);
                ViewModels.PurchasesViewModel.ManageDevicesUrl = serverUrl.TrimEnd('/') + "/manage-devices";
            }
            // The keyed "imp" provider receives serverUrl even when it is empty or null; what it
            // does with that value is up to RestClientBaseUrlProvider.
            SimpleIoc.Default.Register<IRestClientBaseUrlProvider>(() => new RestClientBaseUrlProvider(serverUrl), "imp");
            SimpleIoc.Default.Register<IRestClient>(
                () => new RestClient(SimpleIoc.Default.GetInstance<IRestClientBaseUrlProvider>()), "imp");
            SimpleIoc.Default.Register<RotatorImpl>(() => new RotatorImpl(
                SimpleIoc.Default.GetInstance<IRestClientBaseUrlProvider>("imp"),
                SimpleIoc.Default.GetInstance<IRotatorDecoder>(),
                settings.Get<(string, string, string)>("lastUsedParams", ("", "", ""), true, true))
            {
                // The rotator reports its chosen values through callbackUrls, which writes them
                // back under the same key; the next launch then starts from them.
                callbackUrls = urls => settings.Set<(string, string, string)>("lastUsedParams", urls, true, false)
            });
            SimpleIoc.Default.Register<IRotatorImpl>(() => SimpleIoc.Default.GetInstance<RotatorImpl>());
            SimpleIoc.Default.Register<IRestClientBaseUrlProvider>(() => SimpleIoc.Default.GetInstance<RotatorImpl>());
            // The unkeyed IRestClient wraps the "imp" client together with the rotator. Code that
            // asks for plain IRestClient gets this decorator, not the inner client.
            SimpleIoc.Default.Register<IRestClient>(() => new RestClientDecorator(
                SimpleIoc.Default.GetInstance<IRestClient>("imp"),
                SimpleIoc.Default.GetInstance<IRotatorImpl>()));
            // All factories here run lazily on the first GetInstance, so IMessenger can be
            // registered below this line and still be found.
            SimpleIoc.Default.Register<IRpcServiceExtended>(() => new RpcServiceDecorator(
                SimpleIoc.Default.GetInstance<IRequestBuilder>(),
                SimpleIoc.Default.GetInstance<IRestClient>(),
                SimpleIoc.Default.GetInstance<IRpcServiceLocalizer>(),
                SimpleIoc.Default.GetInstance<IMessenger>()));
            // AuthService asks for IRpcService: it gets the same decorator instance.
            SimpleIoc.Default.Register<IRpcService>(() => SimpleIoc.Default.GetInstance<IRpcServiceExtended>());

            SimpleIoc.Default.Register<IShellNavigationService, ShellNavigationService>();
            SimpleIoc.Default.Register<IExternalNavigationService, ExternalNavigationService>();
            // Messenger.Default is the process-wide messenger, so subscribers and the RPC
            // decorator share one message bus.
            SimpleIoc.Default.Register<IMessenger>(() => Messenger.Default);
        }

        private void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
        }

        /// <param name="AccountId">Identyfikuje użytkownika</param>
        private static async void RegisterUser(string AccountId)
        {
            // Hello key credentials are only opened or created when the platform reports support;
            // otherwise the method does nothing.
            bool isSupported = await KeyCredentialManager.IsSupportedAsync();
            if (isSupported)
            {
                // Opening succeeds only if a key already exists for this AccountId; any other
                // status falls through to creating one.
                var retrieveResult = await KeyCredentialManager.OpenAsync(AccountId);
                if (retrieveResult.Status == KeyCredentialStatus.Success)
                {
                    // The user has previously registered. 
                    IBuffer publicKey = retrieveResult.Credential.RetrievePublicKey();
                    // DataReader copies exactly publicKey.Length bytes into pkData, so the array
                    // holds the whole public key.
                    DataReader pkReader = DataReader.FromBuffer(publicKey);
                    byte[] pkData = new byte[publicKey.Length];
                    pkReader.ReadBytes(pkData);
                    Debugger.Break();
                }
                else
                {
                    var createResult =
                        await KeyCredentialManager.RequestCreateAsync(AccountId, KeyCredentialCreationOption.ReplaceExisting);
                    if (createResult.Status == KeyCredentialStatus.Success)
                    {
                        // Get the public key.
                        IBuffer publicKey = createResult.Credential.RetrievePublicKey();
                        // As in the existing-key branch, the new credential's public key is read
                        // out into a byte array of the buffer's length.
                        DataReader pkReader = DataReader.FromBuffer(publicKey);
                        byte[] pkData = new byte[publicKey.Length];
                        pkReader.ReadBytes(pkData);
                        Debugger.Break();
                    }
                    else if (createResult.Status == KeyCredentialStatus.UserCanceled)
                    {
                        // User cancelled the Windows Hello consent dialog. 
                    }
                    else
                    {
                        // Something else went wrong. 
                    }
                }
            }
            else
            {
                // Windows Hello is not available. 
            }
        }

        private static Guid appGuid = new Guid("83469ebb-f427-404b-bc83-a86b39ee0a35");

        private void NotifyIcon_MouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Minimized goes back to Normal and is activated so the window comes to the front;
            // Normal and Maximized both go to Minimized.
            if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Minimized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Normal;
                System.Windows.Application.Current.MainWindow.Activate();
            }
            else if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Normal)
            {
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
            else if (System.Windows.Application.Current.MainWindow.WindowState == WindowState.Maximized)
            {
                System.Windows.Application.Current.MainWindow.WindowState = WindowState.Minimized;
            }
        }
    }
}
