/*
 * Runs a one-time rating prompt unless the RateUsShown setting is already true. A 5-second
 * start-up timer subscribes to login, lock, unlock and logout messages and starts a 65-second rate
 * timer. Locking pauses that timer, unlocking restarts it, logout discards it and login recreates
 * it. When it fires and at least 10 live records exist, the in-app dialog opens and the shown flag
 * and version are stored. The answer leads either to the store review request or to a feedback
 * mail, and then every subscription and the timer are torn down.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using NLog;
using Passwarden.App.AppServices.DataServices;
using Passwarden.App.Helpers;
using Passwarden.App.Views;
using Windows.Services.Store;

namespace Passwarden.App.AppServices
{
    /// <summary>
    /// This service encapsulated 2 steps for ask customer for rate app:
    /// 1. If user create hes 10 or more items show him dialog with question is he like our app.
    /// 2. If he say he like app, show dialog with suggest rate it in Windows store.
    /// </summary>
    public class RateUsService
    {
        private readonly SyncService syncService;
        private readonly ISettings settings;
        private readonly IMessenger messenger;
        private readonly IApplicationInfo applicationInfo;

        private DispatcherTimer rateTimer;
        private DispatcherTimer preRateTimer;

        /// <summary>
        /// Once the user has been asked (RateUsShown), the process is not started again.
        /// </summary>
        public RateUsService(SyncService syncService, ISettings settings, IMessenger messenger, IApplicationInfo applicationInfo)
        {
            this.syncService = syncService;
            this.settings = settings;
            this.messenger = messenger;
            this.applicationInfo = applicationInfo;

            // Reading through Get with a default of false also writes false to the registry when
            // the value is absent.
            if (settings.Get<bool>("RateUsShown", false, true, false))
            {
                return;
            }
            // A one-shot delay: its tick stops and discards the timer, so it fires at most once.
            preRateTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(5),
            };
            preRateTimer.Tick += PreRateTimer_Tick;
            preRateTimer.Start();
        }

        private void PreRateTimer_Tick(object sender, EventArgs e)
        {
            preRateTimer.Stop();
            preRateTimer = null;

            StartRateUsProcess();
            // The service is first resolved as the signed-in pages open, after this session's
            // Login was sent: this session's rate timer starts here.
            OnAppLogin();
        }

        private void StartRateUsProcess()
        {
            // Handlers stay registered until StopRateUsProcess unregisters this instance.
            messenger.Subscribe(AppMessages.Login, this, OnAppLogin, true);
            messenger.Subscribe(AppMessages.AppDeactivatingTimer, this, OnAppLocked, true);
            messenger.Subscribe(AppMessages.AppUnlocked, this, OnAppUnlocked, true);
            messenger.Subscribe(AppMessages.Logout, this, OnAppLogout, true);
        }

        private void StopRateUsProcess()
        {
            try
            {
                // Unregistering comes first, so messages stop even if a later step throws. When
                // rateTimer is already null, for example after logout, the next line throws and
                // the catch swallows it.
                messenger.Unregister(this);
                rateTimer.Stop();
                rateTimer.Tick -= OnRateTimerTick;
                rateTimer = null;
            }
            catch
            {
                //ignored. on tests we can get error, i think it's about different thread, but not worry.
            }
        }

        private void OnAppLogout()
        {
            if (rateTimer != null)
            {
                rateTimer.Stop();
                rateTimer.Tick -= OnRateTimerTick;
                rateTimer = null;
            }
        }

        private void OnAppUnlocked()
        {
            // Stop followed by Start restarts the full interval; with no timer, before login or
            // after logout, nothing happens.
            rateTimer?.Stop();
            rateTimer?.Start();
        }

        private void OnAppLocked()
        {
            rateTimer?.Stop();
        }

        private void OnAppLogin()
        {
            // Any previous timer is discarded, so each login restarts the full 65-second wait.
            if (rateTimer != null)
            {
                rateTimer.Stop();
                rateTimer.Tick -= OnRateTimerTick;
                rateTimer = null;
            }

            if (rateTimer == null)
            {
                rateTimer = new DispatcherTimer
                {
                    Interval = TimeSpan.FromSeconds(65),
                };
                rateTimer.Tick += OnRateTimerTick;
                rateTimer.Start();
            }
        }

        private async void OnRateTimerTick(object sender, EventArgs e)
        {
            // Excludes records whose Removed equals 2 and every record under a type whose key has
            // Removed equal to 2. With only 9 counted records the tick returns and the timer
            // checks again 65 seconds later.
            if (syncService.syncedTypes.Where(cur => cur.Key.Removed != 2).SelectMany(cur => cur.Value).Where(cur => cur.RpcRecord.Removed != 2).Count() < 10)
                return;

            // Stopped before awaiting the dialog so later ticks cannot open a second dialog while
            // this one is open.
            rateTimer.Stop();
            await ShowRateUsInternalDialog();
        }

        public async Task ShowRateUsInternalDialog()
        {
            try
            {
                string title =  "RATE_US_MODAL_TITLE".GetLocalizedString();
                string text = "RATE_US_MODAL_TEXT".GetLocalizedString();
                string rateButtonText = "RATE_US_MODAL_RATE_BUTTON".GetLocalizedString();
                string issueButtonText = "RATE_US_MODAL_ISSUE_BUTTON".GetLocalizedString();


                var dialog = new ModalDialog(title, text, rateButtonText, true, issueButtonText, pathToDialogImage: "pack://application:,,,/Passwarden.App;component/Resources/rate_us_title.png");

                await dialog.ShowAsync();

                // The flag and version are stored whatever the answer, so on the next start the
                // constructor skips the whole process.
                settings.Set("RateUsShown", true, true, false);
                settings.Set("RegVersion", applicationInfo.Version, true, false);
                // A true result opens the store review request on the dispatcher; false sends the
                // feedback mail; a null result object or a null result does neither.
                if (dialog.ResultObject?.Result == true)
                {
                    await DispatcherHelper.RunAsync(async () =>
                    {
                        await ShowRateUsStoreDialog();
                    });
                }
                else if (dialog.ResultObject?.Result == false)
                {
                    var mailingService = SimpleIoc.Default.GetInstance<IMailingService>();
                    await mailingService.SendLeaveFeedbackMail(true);
                }

                // An exception anywhere above skips this teardown and is swallowed by the empty
                // catch.
                StopRateUsProcess();
            }
            catch (Exception e)
            {
            }
        }


        public async Task<bool> ShowRateUsStoreDialog()
        {
            try
            {
                // Returns true only when the store reports Succeeded; any other status or an
                // exception gives false.
                var result = await StoreContext.GetDefault().RequestRateAndReviewAppAsync();
                return result.Status == StoreRateAndReviewStatus.Succeeded;
            }
            catch (Exception e)
            {
                return false;
            }
        }
    }
}
