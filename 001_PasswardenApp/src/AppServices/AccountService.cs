/*
 * Manages the signed-in account: plain password, one-time password, Google and Facebook sign-in,
 * automatic login from a stored refresh token, registration, confirmation polling and logout. Each
 * successful login path ends in ProcessLoginResponse, which stores the login and token, fetches
 * user info, fills lock defaults, loads the account status and broadcasts LoggedIn or Registered.
 * UpdateAccountStatusAsync saves the status through the storage service, and AutoLoginAsync can
 * later rebuild an offline session from that copy when the server cannot be reached. Social flows
 * keep provider params, login and service name in public caches between the first call and a later
 * two-factor or registration call, and logout clears them.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Passwarden.App.Helpers;
using static Passwarden.App.Models.Storage;
using Passwarden.App.ViewModels;
using RpcBase.Client;
using RpcClient.DataObjects;
using RpcClient.Rpc;
using RpcClient.Rpc.DataObjects;
using RpcClient.Rpc.Extended;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Threading;
using UAM_WPF.Models;
using Windows.Security.Credentials;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// Other app services are resolved on demand from SimpleIoc.Default rather than injected, so
    /// those registrations must exist before MasterFinished, ForceClear, LoginAsync or the
    /// session-expired handler run.
    /// </summary>
    public class AccountService
    {
        /// <summary>
        /// PasswordVault resource name that StoreCreds queries to decide whether a token should be
        /// remembered for a login.
        /// </summary>
        const string PasswordResourceName = "login-settings";
        readonly IRpcServiceExtended rpcService;
        readonly IMessenger messenger;
        readonly StorageService storageService;
        readonly ISettings settings;
        static readonly string TokenConstant = "TokenConst";
        private int CurrentKeyPairIndex = 0;
        /// <summary>
        /// JSON auth parameters from the last Google or Facebook sign-in, with keys already
        /// renamed; Google's two-factor branch extends it. RegisterGoogleAccountAsync,
        /// RegisterFacebookAccountAsync and LoginSocialWithTFAAsync resend it, and both logout
        /// methods null it.
        /// </summary>
        public string AuthParamsCache = null;
        /// <summary>
        /// Service name, "googleplus" or "facebook", that LoginSocialWithTFAAsync sends together
        /// with the cached params and login.
        /// </summary>
        public string SocialServiceCache = null;
        /// <summary>
        /// Set to true by ForceClear, by the Logout subscription and during login; MasterFinished
        /// reads it to choose between a fresh-login and an unlock transition, then resets it.
        /// </summary>
        public bool IsWaitingForMaster = false;
        /// <summary>
        /// Backing field of AccountStatus; some members read the field and others the property, but
        /// both see the same value.
        /// </summary>
        private IAccountStatus accountStatus;
        /// <summary>
        /// Sets IsWaitingForMaster before clearing vault, sync, notification, trash and SSE data,
        /// so the next MasterFinished takes the OnLogin path instead of the unlock path.
        /// </summary>
        internal void ForceClear()
        {
            IsWaitingForMaster = true;
            SimpleIoc.Default.GetInstance<IVaultsService>().ClearData();
            SimpleIoc.Default.GetInstance<SyncService>().UnloadAllData();
            SimpleIoc.Default.GetInstance<INotificationService>().ClearData();
            SimpleIoc.Default.GetInstance<TrashViewModel>().ClearData();
            SimpleIoc.Default.GetInstance<SSEService>().ClearData();
        }
        /// <summary>
        /// Login (email) for the social flow: the provider's email, or the login from the server's
        /// two-factor response, which replaces it.
        /// </summary>
        public string SocialDataCache { get; set; } = null;
        /// <summary>
        /// Which sign-in path is active; ConfirmOneTimePassword reads it to choose between the
        /// typed login and SocialDataCache.
        /// </summary>
        public SocialContext SocialContext { get; private set; } = SocialContext.None;
        public string Login { get; private set; }
        public bool IsLogged { get; private set; }
        public string AutoLoginUrl { get; private set; }
        /// <summary>
        /// Set from the plan string; a plan not in the switch leaves the previous value unchanged.
        /// </summary>
        public SubscriptionType CurrentUserSubscriptionType { get; set; } = SubscriptionType.FreeUser;
        public int FreeDevicesLimit { get; set; }
        public int TotalDevicesAmount { get; set; }
        public bool HasTeamInvites { get; set; }
        public int LoginDeviceNumber { get; set; }
        public bool ShowTrialPurchases { get; set; }
        /// <summary>
        /// Uses lifted comparison on nullable ints, so a null AccountStatus gives false. Example:
        /// LoginDeviceNumber 3 and FreeDevicesLimit 2 give true. It reads the status object, not
        /// the LoginDeviceNumber property copied from it.
        /// </summary>
        public bool DevicesOverflow => AccountStatus?.LoginDeviceNumber > AccountStatus?.FreeDevicesLimit;
        public bool Trial { get; set; }
        public int TrialExpiration { get; set; }
        public bool IsTeamSubscription { get; private set; }
        /// <summary>
        /// Dereferences AccountStatus directly, so it must only be read after a status has been
        /// loaded.
        /// </summary>
        public RpcPasswardenKeyPair CurrentKeyPair => AccountStatus.KeyPair;
        public IAccountStatus AccountStatus
        {
            get => accountStatus;
            private set => accountStatus = value;
        }
        public ILoginInfo UserInfo { get; private set; }
        /// <summary>
        /// Compares the expiration, in Unix seconds, with the current time converted to Unix
        /// seconds. Example: expiration 1000 and now 2000 give true. A null status makes the lifted
        /// comparison false, so the subscription does not count as expired.
        /// </summary>
        public bool IsSubscriptionExpired => AccountStatus?.Expiration.TotalSeconds <= UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(DateTime.Now);
        /// <summary>
        /// Resets only the context and the pending confirmation response; the cached params, login
        /// and service name stay for a later registration or two-factor call.
        /// </summary>
        public void ClearSocialCache()
        {
            try
            {
                SocialContext = SocialContext.None;
                ResponseWaitForConfirm = null;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Runs after the master-password step. A team-invite dialog, or a device-overflow dialog
        /// for a free, unpaid user, ends it early without touching IsWaitingForMaster. Otherwise
        /// the shell is told about a login or an unlock, the subscription-ended dialog may show,
        /// and onboarding starts unless that dialog returned true.
        /// </summary>
        internal async Task MasterFinished()
        {
            var dialogs = SimpleIoc.Default.GetInstance<DialogsManager>();
            if (accountStatus.HasTeamsInvites)
            {
                await dialogs.StartSomeDialog(DialogType.NotificationToFamily);
                return;
            }

            // Refreshes CurrentUserSubscriptionType from the loaded plan so the overflow test
            // below sees the current plan.
            CheckSubscriptionType();
            if (CurrentUserSubscriptionType == SubscriptionType.FreeUser && DevicesOverflow && !accountStatus.IsPaidUser)
            {
                await dialogs.StartSomeDialog(DialogType.DevicesOverflow);
                return;
            }
            // True means this follows a login or a forced clear, so the shell's login handler
            // runs; false means an unlock of an existing session, which also broadcasts
            // AppUnlocked.
            if (IsWaitingForMaster)
            {
                SimpleIoc.Default.GetInstance<ShellViewModel>().OnLogin();
            }
            else
            {
                SimpleIoc.Default.GetInstance<ShellViewModel>().OnAppUnlock();
                messenger.SendEx(AppMessages.AppUnlocked);
            }
            // Holds the subscription-ended dialog's result; it stays false when the subscription
            // is not expired, so onboarding runs.
            bool booo = false;
            if (IsSubscriptionExpired)
            {
                booo = await dialogs.StartSomeDialog(DialogType.SubscriptionEnded);
            }
            if (!booo)
            {
                await SimpleIoc.Default.GetInstance<IOnBoardingService>().OnVaultsInitialized();
            }

            // Reached only when neither early-return dialog was shown.
            IsWaitingForMaster = false;
        }

        /// <summary>
        /// True while UpdateAccountStatusAsync is running, in both its success and failure paths.
        /// </summary>
        public bool IsInUpdatingAccountStatus { get; private set; }
        /// <summary>
        /// The cast requires the injected RPC service to be a RpcServiceDecorator; any other type
        /// makes the cast yield null and the event subscription throw.
        /// </summary>
        public AccountService(IRpcServiceExtended rpcService, ISettings settings, IMessenger messenger, StorageService storageService)
        {
            this.rpcService = rpcService;
            this.messenger = messenger;
            this.storageService = storageService;
            this.settings = settings;
            (this.rpcService as RpcServiceDecorator).SessionExpiredEvent += RpcService_SessionExpiredEvent;
            // Any Logout broadcast, including the ones sent by LogoutAsync and LogoutAgainAsync,
            // marks the session as logged out and waiting for the master step.
            this.messenger.Subscribe(AppMessages.Logout, this, () =>
            {
                IsWaitingForMaster = true;
                IsLogged = false;
            });
        }

        /// <summary>
        /// Raised by StartWaitForconfirmAccount with true when polling saw confirmation and false
        /// when the wait was stopped or the login failed.
        /// </summary>
        public event Action<bool> AccountConfirmed;
        /// <summary>
        /// A logged-in user is logged out at once. If guest data exists, a second logout follows
        /// after one second, and if the guest check itself throws, logout also runs, so LogoutAsync
        /// may be called twice.
        /// </summary>
        async Task RpcService_SessionExpiredEvent()
        {
            if (IsLogged)
            {
                await LogoutAsync();
            }
            try
            {
                // The guest helper is resolved from the container here, so a missing registration
                // lands in the catch and still logs out.
                if (SimpleIoc.Default.GetInstance<IGuestAccountHelper>().IsGuestDataExist())
                {
                    await Task.Delay(1000);
                    await LogoutAsync();
                }
            }
            catch
            {
                await LogoutAsync();
            }
        }
        /// <summary>
        /// A null status maps to 0 seconds, i.e. the Unix epoch. Fifty or more years left counts as
        /// lifetime; otherwise the Hours value of the age decides the one-hour text, and the rest
        /// is formatted with two units.
        /// </summary>
        public string SubscriptionStatus
        {
            get
            {
                Age time = Age.FromDate(UITypesSerializer.UnixTimeStampToUniversalDateTime(AccountStatus?.Expiration.TotalSeconds ?? 0.0));
                if (time.Years >= 50)
                {
                    return "LIFETIME".GetLocalizedString();
                }
                // Reads Hours, whereas SubscriptionStatusNumbers reads TotalHours for the same
                // test.
                if (time.Hours < 1)
                {
                    return "1" + "HOURS".GetLocalizedString();
                }
                return "TIME_LEFT".GetLocalizedString() + " " + time.ToString(2);
            }
        }
        /// <summary>
        /// Same lifetime threshold as SubscriptionStatus, but without the localized prefix and with
        /// a negative-age check; the checks run in the order lifetime, under one total hour,
        /// negative.
        /// </summary>
        public string SubscriptionStatusNumbers
        {
            get
            {
                Age time = Age.FromDate(UITypesSerializer.UnixTimeStampToUniversalDateTime(AccountStatus?.Expiration.TotalSeconds ?? 0.0));
                if (time.Years >= 50)
                {
                    return "LIFETIME".GetLocalizedString();
                }
                if (time.TotalHours < 1)
                {
                    return "1" + "HOURS".GetLocalizedString();
                }
                // Returned as a fixed, non-localized string.
                if (time.IsNegative) return "EXPIRED";
                return time.ToString(2);
            }
        }
        /// <summary>
        /// Same plan-to-type mapping as in UpdateAccountStatusAsync, applied to the status already
        /// held; an unknown plan leaves the type as it was.
        /// </summary>
        private async void CheckSubscriptionType()
        {
            switch (accountStatus.Plan)
            {
                case "free":
                    CurrentUserSubscriptionType = SubscriptionType.FreeUser;
                    break;
                case "personal":
                    CurrentUserSubscriptionType = SubscriptionType.Personal;
                    break;
                case "family":
                    CurrentUserSubscriptionType = SubscriptionType.Family;
                    break;
                case "business":
                    CurrentUserSubscriptionType = SubscriptionType.Business;
                    break;
                default:
                    break;
            }
        }
        /// <summary>
        /// True only when LoadLoginSettings returns both a login and a non-empty decoded token; a
        /// token that fails to decode gives a record with a null token, so the result is false.
        /// </summary>
        public bool IsLoginStoredDataExist()
        {
            var loginData = LoadLoginSettings();
            return !(loginData == null || string.IsNullOrEmpty(loginData?.Token));
        }

        /// <summary>
        /// Starts as RpcError. A missing record or token, a failed response, a session exception or
        /// a ResponseException other than 311 without an HTTP cause all stay RpcError and wipe the
        /// stored login at the end. Code 311 gives UnconfirmedUser. A network failure, or any other
        /// exception, gives OfflineMode when a cached status can be loaded.
        /// </summary>
        public async Task<AutologinStatus> AutoLoginAsync(bool throwException = false, CancellationToken token = default)
        {
            AutologinStatus status = AutologinStatus.RpcError;
            var loginData = LoadLoginSettings();
            if (loginData == null)
            {
                status = AutologinStatus.RpcError;
            }
            else if (string.IsNullOrEmpty(loginData?.Token))
            {
                status = AutologinStatus.RpcError;
            }
            else
            {
                try
                {
                    // Needs the decorator type to reach DoUnmanagedLoginRequest, which logs in
                    // with the stored refresh token instead of a password.
                    var response = await (rpcService as RpcServiceDecorator).DoUnmanagedLoginRequest(loginData.Token);
                    if (response == null || !response.Success)
                    {
                        status = AutologinStatus.RpcError;
                    }
                    else
                    {
                        // rememberPassword true makes ProcessLoginResponse store the token again,
                        // so the next automatic login can repeat this.
                        await ProcessLoginResponse(response, rememberPassword: true);
                        status = AutologinStatus.Success;
                    }
                }
                catch (ResponseException ex)
                {
                    // 311 is the code ProcessLoginResponse throws for an unconfirmed account, so
                    // the stored login is kept for the confirmation step.
                    if (ex.ResponseCode == 311) status = AutologinStatus.UnconfirmedUser;
                    else if (ex.InnerException != null && ex.InnerException is Flurl.Http.FlurlHttpException)
                    {
                        // Login must be set before InitAccountStatusOffline, which copies it into
                        // UserInfo and settings.
                        Login = loginData.Login;
                        rpcService.SetRefreshToken(loginData.Token);
                        // The stored refresh token goes back into the RPC service so calls made
                        // after connectivity returns can use it.
                        status = InitAccountStatusOffline() ? AutologinStatus.OfflineMode : AutologinStatus.RpcError;
                    }
                    else
                        status = AutologinStatus.RpcError;
                }
                catch (InvalidSessionException)
                {
                    // Session failures mean the stored token is no longer usable, so the result is
                    // RpcError and the stored login is cleared below.
                    status = AutologinStatus.RpcError;
                }
                catch (SessionException)
                {
                    status = AutologinStatus.RpcError;
                }
                catch (Exception ex)
                {
                    // Any other failure also yields offline mode when a cached account status
                    // could be loaded.
                    Login = loginData.Login;
                    status = InitAccountStatusOffline() ? AutologinStatus.OfflineMode : AutologinStatus.RpcError;
                    System.Diagnostics.Debugger.Break();
                }
            }
            // Only RpcError removes the stored login; Success and UnconfirmedUser leave settings
            // as ProcessLoginResponse wrote them.
            if (status == AutologinStatus.RpcError)
            {
                ClearLoginSettings();
            }
            else if (status == AutologinStatus.OfflineMode)
            {
                // Offline mode skips ProcessLoginResponse, so the current user and missing lock
                // defaults are set here instead.
                settings.CurrentUser = Login;
                SetDefaultLockSettings(false);
            }
            return status;
        }

        /// <summary>
        /// Returns null both when no login is stored and when a login is stored with an empty
        /// token, because LoadLoginSettings returns null in both cases.
        /// </summary>
        public string GetLastLoggedUser(CancellationToken token = default)
        {
            var loginData = LoadLoginSettings();
            return loginData?.Login;
        }

        /// <summary>
        /// Returns the response only when two-factor input is still needed, and the caller then
        /// calls again with TFAType and TFAKey; a null result means login completed.
        /// </summary>
        public async Task<IResponseLogin> LoginAsync(string login, string password, bool rememberPassword, int TFAType = -1, string TFAKey = null, CancellationToken token = default)
        {
            // Clears the storage cache before the new login so nothing from a previous account is
            // read.
            SimpleIoc.Default.GetInstance<StorageService>().ClearCache();
            SocialContext = SocialContext.None;
            var response = await rpcService.LoginPlainAsync(login, password, TFAType, TFAKey, token);

            if (response.TFARequired)
            {
                return response;
            }
            await ProcessLoginResponse(response, rememberPassword);
            return null;
        }
        /// <summary>
        /// Rebuilds a session from the status saved by UpdateAccountStatusAsync and marks the user
        /// logged in and confirmed. Login must already be set. Returns false, with no state
        /// changed, when nothing is stored or the JSON does not deserialize.
        /// </summary>
        private bool InitAccountStatusOffline()
        {
            var data = storageService.ReadCryptoParams(CryptoType.AccountStatus);
            // "[]" counts as no stored status, the same as null or empty.
            if (string.IsNullOrEmpty(data) || data == "[]") return false;
            try
            {
                AccountStatus = JsonConvert.DeserializeObject<AccountStatusData>(data);
                IsLogged = true;
                // UserInfo is built locally from Login, since no server call is possible here.
                UserInfo = new ResponseUserInfo() { AutoLoginUrl = null, Confirmed = true, Name = Login, NeedConfirmation = true };
                settings.CurrentUser = Login;
                IsWaitingForMaster = true;
                messenger.SendEx(AppMessages.LoggedIn);
                return true;
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Break();
                return false;
            }
        }
        /// <summary>
        /// Shared end of every login path. The login and current refresh token are stored before
        /// any further call, user info then decides confirmation, lock defaults are filled,
        /// IsWaitingForMaster is set and the account status is loaded. Finally LoggedIn or
        /// Registered is sent, and SocialContext is set.
        /// </summary>
        public async Task ProcessLoginResponse(IResponseLogin response, bool rememberPassword, bool social = false, bool onetime = false)
        {
            AutoLoginUrl = response.AutologinUrl;
            Login = response.Username;
            Account.Login = Login;
            IsLogged = true;
            // Reads the refresh token the RPC service holds after the login call that produced
            // this response.
            StoreAuthData(Login, rpcService.RefreshToken, rememberPassword);
            try
            {
                // Server user info takes precedence over the login response for the confirmation
                // flags.
                var uInfo = await rpcService.GetUserInfo();
                UserInfo = new ResponseUserInfo() { AutoLoginUrl = AutoLoginUrl, Confirmed = uInfo.IsConfirmed, Name = response.Username, NeedConfirmation = uInfo.IsNeedConfirmation };
            }
            catch (Exception)
            {
                // Fallback built only from the login response when the user-info call fails; it
                // does not set NeedConfirmation.
                UserInfo = new ResponseUserInfo() { AutoLoginUrl = AutoLoginUrl, Confirmed = response.Confirmed, Name = response.Username };
                System.Diagnostics.Debugger.Break();
            }

            // The auth data stored above remains when this throws; AutoLoginAsync turns code 311
            // into UnconfirmedUser.
            if (!UserInfo.Confirmed && UserInfo.NeedConfirmation)
            {
                throw new ResponseException("Account is not confirmed", 311);
            }
            settings.CurrentUser = Login;
            // Lock settings this machine lacks get their defaults, whether the master setup of a new
            // account or the master password comes next.
            SetDefaultLockSettings(false);
            // Set before the status load so MasterFinished treats what follows as a fresh login.
            IsWaitingForMaster = true;
            // ConfigureAwait(false) lets the remaining steps, including the messenger sends,
            // continue off the UI context; a status load failure propagates out of this method.
            await UpdateAccountStatusAsync().ConfigureAwait(false);

            // No key pair in the status means the account has not been set up yet, so Registered
            // is sent instead of LoggedIn.
            if (AccountStatus.KeyPair == null)
            {
                messenger.SendEx(AppMessages.Registered);
            }
            else
            {
                messenger.SendEx(AppMessages.LoggedIn);
            }
            // A one-time-password login always sets that context; the social flag sets the Google
            // context only when no context was set, so a Facebook context set earlier is kept.
            if (onetime)
            {
                SocialContext = SocialContext.OneTimePassword;
            }
            else if (SocialContext == SocialContext.None && social)
            {
                SocialContext = SocialContext.GoogleContext;
            }
        }

        /// <summary>
        /// Google sign-in through the system browser with a loopback redirect. A listener on a free
        /// local port receives the redirect, a two-minute timer stops it, and the code in the query
        /// is exchanged for tokens. Those tokens give the email and the server login. Timeout, a
        /// page change in the UI or an error in the redirect all end the flow with an exception.
        /// </summary>
        public async Task<IResponseLogin> LoginGoogleAsync(UAMPageModel uAMPageModel, CancellationToken token = default)
        {
            try
            {
                SocialContext = SocialContext.GoogleContext;
                string clientID = "GOOGLE_CLIENT_ID_PLACEHOLDER.apps.googleusercontent.com";
                string authorizationEndpoint = "https://accounts.google.com/o/oauth2/v2/auth";
                // Port 0 lets the operating system choose a free port, which is then read back to
                // build the redirect URI.
                var http = new TcpListener(IPAddress.Loopback, 0);
                http.Start();

                var redirectURI = string.Format("http://{0}:{1}", "127.0.0.1", ((IPEndPoint)http.LocalEndpoint).Port);
                // 32 random bytes encoded as standard Base64, i.e. 44 characters, escaped when put
                // in the URL and checked when the redirect comes back.
                string state = RandomDataBase64url(32);
                var authorizationRequest = string.Format("{0}?&response_type=code&prompt=consent&scope=email%20profile&redirect_uri={1}&client_id={2}&state={3}",
                authorizationEndpoint,
                Uri.EscapeDataString(redirectURI),
                clientID,
                Uri.EscapeDataString(state));
                var cancelUri = new Uri("https://accounts.google.com/o/oauth2/approval");
                // When the timer fires it stops the listener, which makes the pending accept throw
                // ObjectDisposedException; the catch below maps that to the cancel code 21.
                var cancelAwaitAcceptTcpClientAsyncTimer = new DispatcherTimer();
                cancelAwaitAcceptTcpClientAsyncTimer.Interval = TimeSpan.FromMinutes(2);
                cancelAwaitAcceptTcpClientAsyncTimer.Tick += (s, e) =>
                {
                    cancelAwaitAcceptTcpClientAsyncTimer.Stop();
                    http.Stop();
                };
                cancelAwaitAcceptTcpClientAsyncTimer.Start();
                // Snapshot of the open page, compared after the redirect to detect that the user
                // navigated elsewhere while the browser was open.
                var beforeUAMPage = uAMPageModel.GetOpenedContentType;
                System.Diagnostics.Process.Start(authorizationRequest);
                var client = await http.AcceptTcpClientAsync();

                // End listen close Awaiter
                cancelAwaitAcceptTcpClientAsyncTimer.Stop();

                var afterUAMPage = uAMPageModel?.GetOpenedContentType;
                // Only a non-null, changed page type counts as cancellation; a null model after
                // the wait skips the check.
                if (afterUAMPage != null && beforeUAMPage != afterUAMPage)
                {
                    throw new ResponseException("cancel", 21/*Client cancelled*/);
                }
                string data;
                // Only the first line of the HTTP request is read, which holds the method, target
                // with query and protocol version.
                using (StreamReader reader = new StreamReader(client.GetStream()))
                {
                    data = await reader.ReadLineAsync();

                    // Sends a page telling the user the window can be closed and waits 500 ms
                    // before the writer and connection are closed.
                    using (var writer = new StreamWriter(client.GetStream(), Encoding.Default, 1536))
                    {
                        var responseString = "HTTP/1.0 200 OK \r\n";
                        responseString += "Content-Type: text/html; charset=\"utf-8\"\r\n";
                        responseString += "Content-Length: 10331" + "\r\n\r\n";
                        await writer.WriteAsync(responseString + "<!DOCTYPE html><html lang=en><head><meta charset=utf-8><title></title><meta name=viewport content='width=device-width,maximum-scale=1.0,minimum-scale=1.0,initial-scale=1.0 user-scalable=no'/><style>@-ms-viewport{width:device-width}html{font-family:sans-serif;-ms-text-size-adjust:100%;-webkit-text-size-adjust:100%;font-size:10px;-webkit-tap-highlight-color:rgba(0,0,0,0)}body{display:-webkit-box;display:-webkit-flex;display:-moz-box;display:-ms-flexbox;display:flex;-webkit-box-orient:vertical;-webkit-box-direction:normal;-webkit-flex-direction:column;-moz-box-orient:vertical;-moz-box-direction:normal;-ms-flex-direction:column;flex-direction:column;height:100%;min-height:100vh;margin:0;padding:0;font-size:16px;-webkit-overflow-scrolling:touch;background-color:#d9d9d9}#main{-webkit-box-flex:1;-webkit-flex:1 0 auto;-moz-box-flex:1;-ms-flex:1 0 auto;flex:1 0 auto}*{box-sizing:border-box}:before,:after{box-sizing:border-box}.logo{height:220px;margin:0 auto;line-height:220px;text-align:center}.logo>img{display:inline-block;width:128px;height:auto;border:0;vertical-align:middle}.text{height:100px;font-size:32px;text-align:center;background-color:#e5e5e5;color:#454545;line-height: 100px}.text>p{display: inline-block;line-height:32px;margin:0;vertical-align:middle}@media(max-width:480px){.logo{height: 140px;line-height:140px;}.logo>img{width:82px}.text{font-size:26px}}@media(max-width:319px){.text{font-size:18px}}</style></head><body><div id=main><div class=logo><img src=\"data:image/png;base64,iVBORw0KGgoAAAANSUhEUgAAAKAAAADCCAYAAADO88l8AAAY6ElEQVR4AWLMBQUU+HdxgIatFwYgyxAMAIYQijMQ43O0wUfELsDj+gWIFz16LMHD+gGIF//2/7cKiCf/TgMxYAHFL4D8FlIILiXAjwbQ+AGIF3mSegDETRfAeP3G2WngrF0XuGjJsugSLYsPaLWUpFwS0AH0a7003zwFIF6ycnU40Lc38PAH3H4NUA/0ywB41qwNQN++gPsDiG8ClQDxPaDSSwC1fQDiRX19fUD+/oAEkHd+/vrVDMSLAIcCAMDf/v2zGUgvHsSpBxiAfP0BmEdAfAOo9BJAbR+AeNHPnz87gHjzz58//0EgCuBAAAMPHEADHVB+JeK1aKD+Q0D9oAwE0Q+UA+JFgF4BiBcFSv0HgUoQH+gdBADx5k+fPtkAxJs/fvzYDsSbP3782A7EA3r6ARAnAPH6D0C8CJD/vlDxF4ASIF5sQDBQv/l3gn626ABk6w9AvGjp0qUPgXgBUH8VEC8AStoCxIuAlM0CiBeB+HpAPPvXr1+VQLwQqB7oHYCA+g9AvMjPz68ciBcC8SJA+iFQP1CfLhCDxJXBejig6wdAvADoEZAAM/kuyKcfQHz9H789pd++fe/064dIvAA+Eb0DEAwAFLSLATAB5+fPAdBBQLwIRJfAZAPQS/8B4kWMXIyM+Gn2bKAfDuD0+/FuuUzgESC+ALoKZi9YgFiguiAXUP0AxIvsoKyBQExlvachELPAnABiip2QEEj/mDhpEtAPB1r7ztq1UdAJ5AHx4vPnz9sBxJv+/PmzE4gHku6DcTdQrwEQX7tyxRhIGwHxKfoBGADkgfgEEC8CkU9BfAAoD8SLPnz4YAPE27///38EEC8A0v+ASu8B8eKPHz+WA/FCQPkdQLwIqH4H4kVAPB0oD8SLPnz4YLdr1y5GIF580aJFjEC8CCh/AYgXAfF0oDwQL/z48aPd7Nmzydq7IF40ZMgQAoAAAAD//0GMsywAAAAGSURBVAMAF5Vjc/tDTQ8AAAAASUVORK5CYII=\" alt=\"ZalsaTor\"/></div><div class=text><p>You can close this window!</p> </div></div><script>var href=document.location.href;if(href.indexOf(\"#\")!=-1){href=href.replace(\"#\",\"\");document.location.href=href};</script></body></html>");
                        // ConfigureAwait(true) keeps the continuation on the UI context, which
                        // Activate on the main window below needs.
                        await Task.Delay(500).ConfigureAwait(true);
                    }
                }


                client.Close();

                http.Stop();

                App.Current.MainWindow.Activate();
                // Takes the second space-separated token as the request target. Example: "GET
                // /?state=abc&code=xyz HTTP/1.1" gives "/?state=abc&code=xyz", then the query
                // "state=abc&code=xyz". A missing line or target gives an empty query.
                var requestTarget = data?.Split(' ').ElementAtOrDefault(1) ?? string.Empty;
                var queryIndex = requestTarget.IndexOf('?');
                var queryStrings = HttpUtility.ParseQueryString(queryIndex >= 0 ? requestTarget.Substring(queryIndex + 1) : string.Empty);
                // An error parameter, a state different from the one sent, or a missing code each
                // throw a plain Exception, which the outer catch rethrows.
                if (queryStrings.AllKeys.Contains("error"))
                {
                    throw new Exception();
                }
                // Ordinal comparison, so the state must match character for character, including
                // Base64 padding.
                if (!string.Equals(queryStrings.Get("state"), state, StringComparison.Ordinal))
                {
                    throw new Exception();
                }
                string code = queryStrings.Get("code");
                if (string.IsNullOrEmpty(code))
                {
                    throw new Exception();
                }
                // The exchange must use the same redirect URI as the authorization request.
                string authparams = await GoogleAuthHelper.PerformCodeExchange(
                    clientID,
                    code,
                    redirectURI
                );
                // Plain string replacement renames keys to the names used afterwards:
                // ParseGoogleAuthenticationResult reads "accessToken", and the renamed JSON is
                // what the server receives.
                authparams = authparams.Replace("access_token", "accessToken");
                authparams = authparams.Replace("server_code", "auth_code");
                string login = await ParseGoogleAuthenticationResult(authparams);
                AuthParamsCache = authparams;
                SocialDataCache = login;
                // The cache is filled before this call so registration or the two-factor step can
                // reuse it if the server rejects or defers the login.
                var response = await RpcGoogleLoginAsync(login, authparams, token);
                // On two-factor, the refresh token, ID token and login from the server's response
                // are merged into the cached params JSON for LoginSocialWithTFAAsync; if the merge
                // throws, the unmerged params stay cached.
                if (response.TFARequired)
                {
                    try
                    {
                        var TFARrelated = (response as ResponseLoginTFA).AuthSocialRelatedData;
                        var loginRelated = JObject.Parse(authparams);
                        loginRelated["refresh_token"] = TFARrelated.RefreshToken;
                        loginRelated["id_token"] = TFARrelated.IdToken;
                        loginRelated["login"] = TFARrelated.Login;
                        AuthParamsCache = loginRelated.ToString(Formatting.None);
                    }
                    catch (Exception)
                    {
                        System.Diagnostics.Debugger.Break();
                    }
                }
                return response;
            }
            catch (ResponseException ex)
            {
                if (ex.ResponseCode == 403 /* Email not found */)
                {
                    throw ex;
                }
                else
                {
                    throw;
                }
            }
            catch (ObjectDisposedException)
            {
                // Thrown by the accept when the timeout timer stopped the listener; reported as
                // the client-cancel code 21.
                throw new ResponseException("cancel", 21 /*Client cancelled*/);
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Depends on AuthParamsCache and SocialDataCache left by LoginGoogleAsync and completes
        /// login with the registration response.
        /// </summary>
        internal async Task RegisterGoogleAccountAsync(bool isTermAgree, bool isWantToReceiveMail, CancellationToken token = default)
        {
            var params_ = AuthParamsCache;
            var login = SocialDataCache;
            SocialServiceCache = "googleplus";
            var socialLoginArgs = new SocialLoginArgs()
            {
                Login = login,
                Service = "googleplus",
                Params = params_
            };
            var response = await rpcService.RegisterSocialAccountAsync(socialLoginArgs, isTermAgree, isWantToReceiveMail, token: token).ConfigureAwait(false);
            await ProcessLoginResponse(response, true);
        }
        /// <summary>
        /// Set by the Facebook paths when the server reports an unconfirmed account; cleared by
        /// ClearSocialCache and both logout methods.
        /// </summary>
        public IResponseLogin ResponseWaitForConfirm;
        /// <summary>
        /// Sets the Google context, Login and service name, then asks the server. Unlike
        /// LoginAsync, it returns the response whether login completed or two-factor is needed.
        /// </summary>
        private async Task<IResponseLogin> RpcGoogleLoginAsync(string login, string authparams, CancellationToken token)
        {
            SocialContext = SocialContext.GoogleContext;
            Login = login;
            SocialServiceCache = "googleplus";
            var socialLoginArgs = new SocialLoginArgs()
            {
                Login = login,
                Service = "googleplus",
                Params = authparams
            };
            IResponseLogin response = await rpcService.LoginSocialAsync(socialLoginArgs, token: token);
            // The server's login replaces the provider email so the two-factor retry sends the
            // login the server expects.
            if (response.TFARequired)
            {
                SocialDataCache = (response as ResponseLoginTFA).AuthSocialRelatedData.Login;
                return response;
            }
            await ProcessLoginResponse(response, true);
            return response;
        }
        /// <summary>
        /// Example: length 32 gives 32 random bytes and a 44-character Base64 string ending in one
        /// "=".
        /// </summary>
        private static string RandomDataBase64url(uint length)
        {
            IBuffer buffer = CryptographicBuffer.GenerateRandom(length);
            return CryptographicBuffer.EncodeToBase64String(buffer);
        }


        /// <summary>
        /// Expects the params JSON to be a flat object with an "accessToken" entry; a missing key
        /// throws KeyNotFoundException. Returns the "email" field from the user-info response.
        /// </summary>
        private async Task<string> ParseGoogleAuthenticationResult(string authparams)
        {
            var jsonResults = JsonConvert.DeserializeObject<Dictionary<string, string>>(authparams);
            // This key exists only after the renaming done in LoginGoogleAsync.
            string accessToken = jsonResults["accessToken"];
            var request = (HttpWebRequest)WebRequest.Create("https://www.googleapis.com/oauth2/v2/userinfo");
            request.Method = "GET";
            request.Headers.Add(string.Format("Authorization: Bearer {0}", accessToken));
            request.ContentType = "application/x-www-form-urlencoded";
            request.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            var response = await request.GetResponseAsync();
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                var userinfo = await reader.ReadToEndAsync();
                var email = JsonConvert.DeserializeObject<Dictionary<string, string>>(userinfo)["email"];
                return email;
            }
        }

        /// <summary>
        /// Second step of a social login. type is the two-factor method and token is the code, not
        /// a cancellation token. Returns the response when more input is needed and null when login
        /// completed; throws when the cached params or login are empty.
        /// </summary>
        public async Task<RpcClient.Rpc.DataObjects.IResponseLogin> LoginSocialWithTFAAsync(int type, string token)
        {
            if (string.IsNullOrEmpty(AuthParamsCache) || string.IsNullOrEmpty(SocialDataCache)) throw new Exception("Social data is empty");
            var response = await rpcService.LoginSocialAsync(new SocialLoginArgs() { Login = SocialDataCache, Params = AuthParamsCache, Service = SocialServiceCache }, type, token);
            if (response.TFARequired)
            {
                return response;
            }
            await ProcessLoginResponse(response, rememberPassword: true);
            return null;
        }

        /// <summary>
        /// Facebook sign-in through WebAuthenticationBroker with a token response. A successful
        /// result is parsed into an access token and expiry, the email is looked up, and the server
        /// login runs. Any non-ResponseException failure becomes cancel code 21, and IsRequesting
        /// is reset in every case.
        /// </summary>
        public async Task<IResponseLogin> LoginFacebookAsync(UAMSharedModel sharedModel, CancellationToken token = default)
        {
            try
            {
                SocialContext = SocialContext.FacebookContext;
                Uri startUri = new Uri("https://www.facebook.com/v3.2/dialog/oauth?response_type=token&client_id=FACEBOOK_APP_ID_PLACEHOLDER&redirect_uri=https://id.zalsator.com&scope=email");
                Uri endUri = new Uri("https://id.zalsator.com");
                // Any status other than Success, such as a user cancel, is reported as code 21.
                var AWebResult = await WebAuthenticationBroker.AuthenticateAsync(startUri, endUri, true);
                if (WebAuthenticationStatus.Success == AWebResult.ResponseStatus)
                {
                    sharedModel.PreventKSLoaderAnimation = false;
                    sharedModel.IsRequesting = true;
                    // The token and expiry are taken by position, the first and third values, so
                    // this depends on the parameter order in the response data.
                    string access_token = HttpUtility.ParseQueryString(AWebResult.ResponseData).Get(0);
                    string expires_in = HttpUtility.ParseQueryString(AWebResult.ResponseData).Get(2);

                    JObject authParams = new JObject
                    {
                        new JProperty("accessToken", access_token),
                        new JProperty("expires_in", expires_in)
                    };
                    // Indented JObject output uses CRLF line breaks; they are normalized to LF
                    // before the params are cached and sent.
                    var authparams = authParams.ToString().Replace("\r\n", "\n");
                    // The email may be null when the profile lacks one; RpcFacebookLogin then
                    // falls back to the server's username.
                    var login = await ParseFaceebokAuthenticationResult(access_token);

                    try
                    {
                        AuthParamsCache = authparams;
                        SocialDataCache = login;
                        return await RpcFacebookLogin(login, authparams, isManualLogin: true, token: token);
                    }
                    catch (ResponseException ex)
                    {
                        // When no email was obtained, the error is tagged "NeedEmail" so the
                        // caller can ask the user for one and use the login overload of
                        // RegisterFacebookAccountAsync.
                        if (ex.ResponseCode == 403 /* Email not found */)
                        {
                            ex.CustomErrorDesc = string.IsNullOrEmpty(SocialDataCache) ? "NeedEmail" : ex.CustomErrorDesc;
                            throw ex;
                        }
                        else
                        {
                            throw;
                        }
                    }
                }
                else
                {
                    throw new ResponseException("Cancel", 21 /*Client cancelled*/);
                }
            }
            catch (ResponseException ex)
            {
                if (ex.ResponseCode == 403 /* Email not found */)
                {
                    throw ex;
                }
                else
                {
                    throw;
                }
            }
            catch (Exception ex)
            {
                // Catches anything else, including HTTP errors from the email lookup, and reports
                // it as a cancel.
                throw new ResponseException("Cancel", 21 /*Client cancelled*/);
            }
            finally
            {
                // Runs after every outcome, so the loading state is never left on.
                sharedModel.IsRequesting = false;
            }
        }

        /// <summary>
        /// Sets the Facebook context, Login and service name and asks the server. An unconfirmed
        /// response is kept, a two-factor response replaces SocialDataCache with the server login,
        /// and otherwise login is completed. The response is returned in all cases.
        /// </summary>
        private async Task<IResponseLogin> RpcFacebookLogin(string login, string authparams, bool isManualLogin, CancellationToken token)
        {
            SocialContext = SocialContext.FacebookContext;
            Login = login;
            SocialServiceCache = "facebook";
            var socialLoginArgs = new SocialLoginArgs()
            {
                Login = login,
                Service = "facebook",
                Params = authparams
            };
            IResponseLogin response = await rpcService.LoginSocialAsync(socialLoginArgs, token: token);
            // Kept whenever the server reports the account unconfirmed, including on the
            // two-factor branch.
            if (!response.Confirmed)
            {
                ResponseWaitForConfirm = response;
            }
            if (response.TFARequired)
            {
                SocialDataCache = (response as ResponseLoginTFA).AuthSocialRelatedData.Login;
                return response;
            }
            // Fills the cached login from the server's username only when the Graph lookup gave no
            // email.
            if (string.IsNullOrEmpty(SocialDataCache) && !string.IsNullOrEmpty(response.Username))
            {
                SocialDataCache = response.Username;
            }
            await ProcessLoginResponse(response, rememberPassword: true);
            return response;
        }

        /// <summary>
        /// Calls the Graph "me" endpoint with only the email field requested.
        /// </summary>
        private async Task<string> ParseFaceebokAuthenticationResult(string accessToken)
        {
            using (HttpClient client = new HttpClient())
            {
                var emailResponse = await client.GetStringAsync("https://graph.facebook.com/v3.2/me?access_token=" + accessToken + "&fields=email");
                // Casting a missing property to string yields null, so a profile without an email
                // returns null rather than throwing.
                return (string)JObject.Parse(emailResponse)["email"];
            }


        }

        /// <summary>
        /// Overload for when the user supplies the email: it sets the cached login, then runs the
        /// normal registration.
        /// </summary>
        public async Task RegisterFacebookAccountAsync(string login, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
        {
            SocialDataCache = login;
            await RegisterFacebookAccountAsync(isAgreeTermsConditions, doReceiveEmails, token);
        }
        /// <summary>
        /// Requires both the params and login from LoginFacebookAsync; either one empty throws
        /// before any server call.
        /// </summary>
        public async Task RegisterFacebookAccountAsync(bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
        {
            var params_ = AuthParamsCache;
            var login = SocialDataCache;
            if (string.IsNullOrEmpty(params_) || string.IsNullOrEmpty(login))
            {
                throw new Exception("Cannot load params");
            }
            SocialServiceCache = "facebook";
            var socialLoginArgs = new SocialLoginArgs()
            {
                Login = login,
                Service = "facebook",
                Params = params_
            };
            var response = await rpcService.RegisterSocialAccountAsync(socialLoginArgs, isAgreeTermsConditions, doReceiveEmails, token: token).ConfigureAwait(false);
            if (!response.Confirmed)
            {
                ResponseWaitForConfirm = response;
            }
            await ProcessLoginResponse(response, rememberPassword: true);
        }

        /// <summary>
        /// forceSet overwrites all three lock settings; otherwise only keys that read as null get
        /// the default, so values already chosen on this machine are kept. Both callers here pass
        /// false.
        /// </summary>
        void SetDefaultLockSettings(bool forceSet = true)
        {
            try
            {
                if (forceSet)
                {
                    settings.Set("lockTime", 300);
                    settings.Set("lockState", true);
                    settings.Set("lockOnSleep", true);
                }
                else
                {
                    // Reading as object makes a missing key distinguishable from a stored false or
                    // 0.
                    if (settings.Get<object>("lockTime") == null)
                        settings.Set("lockTime", 300);
                    if (settings.Get<object>("lockState") == null)
                        settings.Set("lockState", true);
                    if (settings.Get<object>("lockOnSleep") == null)
                        settings.Set("lockOnSleep", true);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Registers, sets the current user, then starts confirmation polling on a background task
        /// without awaiting it, so this returns as soon as registration succeeds.
        /// </summary>
        public async Task CreateAccountAsync(string login, string password, bool marketingMail, bool termsAndConditions)
        {
            await rpcService.RegisterPlainAccountAsync(login, password, termsAndConditions, marketingMail);
            settings.CurrentUser = login;
            // The background task's exceptions are not observed by the caller.
            _ = Task.Run(async () =>
            {
                await StartWaitForconfirmAccount(login, password);
            });
        }

        public async Task NewCreateAccountAsync(string login, bool marketingMail, bool termsAndConditions)
        {
        }

        public async Task<bool> StartGuestAccount(bool isRelogin = false)
        {
            return false;
        }

        public async Task SendRecoverMail(string login)
        {
            await rpcService.RecoveryPasswordMailSendAsync(login);
        }

        public async Task SendTFAMailOneMoreTime(string login)
        {
            await rpcService.SendMailTFACode(login);
        }

        public async Task ResendConfirmationMail(string login)
        {
            await rpcService.SendMailConfirmation(login);
        }

        /// <summary>
        /// Returns only the server's Success flag; it does not log in.
        /// </summary>
        public async Task<bool> ConfirmAccountWithKey(string key, string login)
        {
            var res = await rpcService.ConfirmAccountRequet(login, key);
            return res.Success;
        }

        /// <summary>
        /// Static, so one flag is shared by every instance: only one polling loop runs at a time,
        /// and StopWaitForconfirmAccount ends it at its next check.
        /// </summary>
        private static bool WaitForConfirm;
        public void StopWaitForconfirmAccount()
        {
            WaitForConfirm = false;
        }
        /// <summary>
        /// Optionally logs in to obtain a session, stores the login with the current refresh token,
        /// then polls user info until confirmed, confirmation not needed, or stopped. It raises
        /// AccountConfirmed and runs AutoLoginAsync only on confirmation. A failed login clears the
        /// flag, so the loop is skipped and the event reports false.
        /// </summary>
        public async Task StartWaitForconfirmAccount(string user, string pass, bool loginNeeded = true)
        {
            if (WaitForConfirm) return;
            WaitForConfirm = true;
            // Delays grow by 5 s after each wait until they reach 30 s: waits of 5, 10, 15, 20,
            // 25, 30, 30… seconds.
            int startDelay = 5000;
            try
            {
                // With loginNeeded false, the session already held by the RPC service is used.
                if (loginNeeded)
                {
                    await rpcService.LoginPlainAsync(user, pass);
                }
            }
            catch (Exception ex)
            {
                WaitForConfirm = false;
                System.Diagnostics.Debugger.Break();
            }
            // Runs even when the login above failed, storing whatever refresh token the RPC
            // service holds.
            if (!string.IsNullOrEmpty(user))
            {
                StoreAuthDataExternal(user);
            }
            while (WaitForConfirm)
            {
                await Task.Delay(startDelay);
                // Once startDelay reaches 30000 the condition fails and it stays at 30000.
                if (startDelay < 30000)
                {
                    startDelay += 5000;
                }
                try
                {
                    if (WaitForConfirm)
                    {
                        var response = await rpcService.GetUserInfo();
                        // A null response keeps polling.
                        if (response == null) continue;
                        // Leaves the loop with WaitForConfirm still true, which marks success for
                        // the steps below.
                        if (response.IsConfirmed || !response.IsNeedConfirmation) break;
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debugger.Break();
                }
            }
            // The flag is still true only when polling ended by confirmation; a stop makes it
            // false.
            if (AccountConfirmed != null) AccountConfirmed(WaitForConfirm);
            if (WaitForConfirm)
            {
                await AutoLoginAsync();
                WaitForConfirm = false;
            }
        }

        /// <summary>
        /// The server logout may fail; the return in catch only swallows the error, and the finally
        /// block still clears local state in every case. The user's settings are cleared while
        /// CurrentUser still names that user, and the Logout broadcast also triggers the
        /// constructor's handler.
        /// </summary>
        public async Task LogoutAsync()
        {
            try
            {
                await rpcService.LogoutAsync();
            }
            catch
            {
                // Swallows the server error; the finally block below still runs.
                return;
            }
            finally
            {
                // Runs before CurrentUser is set to null below.
                settings.ClearSettingsForUser();
                SocialContext = SocialContext.None;
                ResponseWaitForConfirm = null;
                AuthParamsCache = null;
                SocialDataCache = null;
                SocialServiceCache = null;
                IsLogged = false;
                AccountStatus = null;
                AutoLoginUrl = null;
                // Writes a login record with a null login and an empty token, which
                // LoadLoginSettings then reads as no stored login.
                StoreAuthData(null, null, false);
                settings.CurrentUser = null;
                settings.Set("token", "");
                messenger.SendEx(AppMessages.Logout);
            }
        }

        /// <summary>
        /// Same local reset as LogoutAsync without the server call or ClearSettingsForUser; any
        /// exception is swallowed.
        /// </summary>
        public async Task LogoutAgainAsync()
        {
            try
            {
                SocialContext = SocialContext.None;
                ResponseWaitForConfirm = null;
                AuthParamsCache = null;
                SocialDataCache = null;
                SocialServiceCache = null;
                IsLogged = false;
                AccountStatus = null;
                AutoLoginUrl = null;
                StoreAuthData(null, null, false);
                settings.CurrentUser = null;
                settings.Set("token", "");
                messenger.SendEx(AppMessages.Logout);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Loads the status through RetryHelper and copies its fields into the flat properties. It
        /// also saves the status as JSON for offline start and brackets the work with
        /// AccountStatusChanging and AccountStatusChanged or AccountStatusFailed. Cancellation is
        /// swallowed and leaves AccountStatus unchanged; every other failure is rethrown.
        /// </summary>
        public async Task UpdateAccountStatusAsync(CancellationToken token = default, int attempts = 3, TimeSpan? retryDelay = default)
        {
            try
            {
                IsInUpdatingAccountStatus = true;
                messenger.SendEx(AppMessages.AccountStatusChanging);
                // Defaults to three attempts with 5 s between them; the predicate accepts only a
                // non-null status.
                var retryHelper = new RetryHelper<IAccountStatus>(attempts, retryDelay ?? TimeSpan.FromSeconds(5), i => i != null);
                var result = await retryHelper.Run(async (t, a) =>
                {
                    try
                    {
                        // Returns null without calling the server when not logged in, which the
                        // predicate treats as a failed attempt.
                        if (!IsLogged) return null;
                        return await rpcService.GetAccountStatusAsync(true, t);
                    }
                    catch (Exception ex)
                    {
                        // After a failed call, a further 3 s pass before null is returned.
                        await Task.Delay(3000);
                        System.Diagnostics.Debugger.Break();
                    }
                    return null;
                }, token);
                // A null result after all attempts throws here, which the catch turns into
                // AccountStatusFailed and rethrows.
                AccountStatus = result ?? throw new InvalidOperationException("Account status isn't received");
                // Any non-zero team member type counts as a team subscription.
                IsTeamSubscription = AccountStatus.TeamMemberType != 0;
                switch (result.Plan)
                {
                    case "free":
                        CurrentUserSubscriptionType = SubscriptionType.FreeUser;
                        break;
                    case "personal":
                        CurrentUserSubscriptionType = SubscriptionType.Personal;
                        break;
                    case "family":
                        CurrentUserSubscriptionType = SubscriptionType.Family;
                        break;
                    case "business":
                        CurrentUserSubscriptionType = SubscriptionType.Business;
                        break;
                    default:
                        break;
                }
                Trial = AccountStatus.Trial;
                FreeDevicesLimit = AccountStatus.FreeDevicesLimit;
                TotalDevicesAmount = AccountStatus.TotalDevicesAmount;
                HasTeamInvites = AccountStatus.HasTeamsInvites;
                ShowTrialPurchases = accountStatus.ShowTrialPurchases;
                TrialExpiration = AccountStatus.TrialExpiration;
                LoginDeviceNumber = accountStatus.LoginDeviceNumber;
                // The saved JSON is what InitAccountStatusOffline reads back for offline mode.
                this.storageService.SaveCryptoParams(JsonConvert.SerializeObject(accountStatus), CryptoType.AccountStatus);
                IsInUpdatingAccountStatus = false;
                messenger.SendEx(AppMessages.AccountStatusChanged);
            }
            catch (Exception ex)
            {
                IsInUpdatingAccountStatus = false;
                messenger.SendEx(AppMessages.AccountStatusFailed);
                System.Diagnostics.Debugger.Break();
                // Cancellation ends quietly; callers see a completed task.
                if (ex is TaskCanceledException)
                {
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Keeps the token only when the password vault holds a non-empty password for this login
        /// under the resource name.
        /// </summary>
        void StoreCreds(string login, string token)
        {
            bool rememberPassword;
            try
            {
                // Retrieve throws when no entry exists, which the catch turns into not remembering
                // the token.
                var cred = new PasswordVault().Retrieve(PasswordResourceName, login);
                rememberPassword = !string.IsNullOrEmpty(cred?.Password);
            }
            catch
            {
                rememberPassword = false;
            }
            StoreAuthData(login, token, rememberPassword);
        }

        /// <summary>
        /// Always writes the login record, then stores the token encoded when rememberPassword is
        /// true and an empty string otherwise. An exception from encoding leaves the record written
        /// and the previous token value in place.
        /// </summary>
        void StoreAuthData(string login, string token, bool rememberPassword)
        {
            settings.SetSerialized(new LoginSettings(login));
            try
            {
                // A null token here, as in a logout, is passed to the encoder.
                if (rememberPassword)
                    settings.Set("token", this.storageService.EncodeStringThroughEncoder(token));
                else
                {
                    settings.Set("token", "");
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Break();
            }
        }

        /// <summary>
        /// Stores the RPC service's current refresh token and always remembers it.
        /// </summary>
        public void StoreAuthDataExternal(string login)
        {
            StoreAuthData(login, rpcService.RefreshToken, true);
        }

        /// <summary>
        /// Removes the login record and empties the token; a failure while writing the token is
        /// ignored.
        /// </summary>
        void ClearLoginSettings()
        {
            settings.SetSerialized<LoginSettings>(null);
            try
            {
                settings.Set("token", "");
            }
            catch
            {

            }
        }


        /// <summary>
        /// Returns a login and token only when both are present. A missing login or an empty token
        /// gives null. A token that fails to decode gives the login with a null token, and a
        /// failure reading the record gives an empty login with a null token. AutoLoginAsync treats
        /// every case without a token as RpcError.
        /// </summary>
        LoginInfo LoadLoginSettings()
        {
            try
            {
                var login = settings.GetDeserialized<LoginSettings>();

                // Covers both a missing record and a record written with a null login by logout.
                if (String.IsNullOrEmpty(login?.Login))
                {
                    return null;
                }
                try
                {
                    // An empty stored token decodes to empty and falls through to the null result
                    // at the end.
                    var token = this.storageService.DecodeStringThroughEncoder(settings.Get<string>("token"));
                    if (!string.IsNullOrEmpty(token))
                    {
                        return new LoginInfo(login.Login, token);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Debugger.Break();
                    // The login is still returned so GetLastLoggedUser can show it even without a
                    // usable token.
                    return new LoginInfo(login.Login, null);
                }

            }
            catch (Exception ex)
            {
                System.Diagnostics.Debugger.Break();
                // An unreadable record yields an empty login rather than null.
                return new LoginInfo("", null);
            }
            return null;
        }


        /// <summary>
        /// Immutable pair of stored login and decoded token returned by LoadLoginSettings.
        /// </summary>
        private class LoginInfo
        {
            public LoginInfo(string login, string token)
            {
                Login = login;
                Token = token;
            }

            public string Login { get; }
            public string Token { get; }
        }

        public async Task<IResponse> LoginWithoutPasswordAsync(string login, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            return await rpcService.LoginWithoutPasswordPlainAsync(login, TFAType, TFAKeys, token);
        }

        public async Task<ResponseUserInfo.ResponseUserStatus> CheckUserStatusAsync(string login, CancellationToken token = default)
        {
            return await rpcService.CheckUserStatusAsync(login, token);
        }

        public async Task<IResponseLogin> ConfirmOneTimePassword(string key, string login, int TFAType = -1, string TFAKeys = null, CancellationToken token = default)
        {
            // Without a social context the typed login is used; in a Google or Facebook context
            // the cached social login is sent.
            var finalLogin = SocialContext == SocialContext.None || SocialContext == SocialContext.OneTimePassword ? login : SocialDataCache;
            var response = await rpcService.ConfirmOneTimePasswordRequet(finalLogin, key, TFAType, TFAKeys, token);
            // Set before the two-factor check, so a retry after two-factor input uses the typed
            // login.
            SocialContext = SocialContext.OneTimePassword;
            if (response.TFARequired)
            {
                return response;
            }
            await ProcessLoginResponse(response, rememberPassword: true, onetime: true);
            return null;
        }

        /// <summary>
        /// Registers with the fast-registration call and sets the current user; it neither logs in
        /// nor starts confirmation polling.
        /// </summary>
        public async Task RegisterFastAccountAsync(string login, string password, bool isAgreeTermsConditions, bool doReceiveEmails, CancellationToken token = default)
        {
            await rpcService.RegisterFastAccountAsync(login, password, null, null, null, null, isAgreeTermsConditions, doReceiveEmails, token);
            settings.CurrentUser = login;
        }
    }

}
