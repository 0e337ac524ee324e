/*
 * Locks the app after a period without user input, or when Windows reports certain session
 * switches, and signals the lock through the messenger. Messenger notifications for login, logout,
 * unlock and settings changes drive its state. The handle flag mirrors the "lockState" setting and
 * gates the inactivity timer, while "lockOnSleep" decides whether the SessionSwitch handler is
 * attached. Keyboard, mouse-button and wheel input on any Window restarts the timer after a short
 * quiet period, and a timer tick broadcasts AppDeactivatingTimer and sets Locked. OnAppLogin reads
 * both settings and starts the timer, so the countdown only runs after login.
 */
using System;
using System.Threading.Tasks;
using Microsoft.Win32;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using System.Security.Cryptography;
using System.Windows.Media.Animation;

namespace Passwarden.App.AppServices
{
    public class OSActionInterceptor
    {
        private readonly IMessenger messanger;
        private readonly ISettings settings;
        /// <summary>
        /// One DispatcherTimer is reused throughout: intercepting starts and stops it, input
        /// restarts it, and its Interval holds the last applied "lockTime" in seconds.
        /// </summary>
        private DispatcherTimer _timer = new DispatcherTimer();
        /// <summary>
        /// Created once so every subscribe and unsubscribe of SystemEvents.SessionSwitch uses the
        /// same delegate.
        /// </summary>
        private SessionSwitchEventHandler sessionSwitchEventHandler;
        /// <summary>
        /// Set by a timer tick or an AppDeactivatingTimer message, and cleared by AppUnlocked or
        /// login; while it is true, timer ticks do nothing.
        /// </summary>
        public bool Locked { get; private set; } = false;
        /// <summary>
        /// Mirrors the "lockState" setting; when false, ticks are ignored and OnLocktimeChanged
        /// does not start the timer.
        /// </summary>
        private bool handle = false;
        private bool onSleep = false;

        public OSActionInterceptor(IMessenger messanger, ISettings settings)
        {
            sessionSwitchEventHandler = new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            this.messanger = messanger;
            this.settings = settings;
            messanger.Subscribe(AppMessages.Login, this, OnAppLogin);
            messanger.Subscribe(AppMessages.Logout, this, OnAppLogout);
            messanger.Subscribe(AppMessages.AppUnlocked, this, OnAppUnlocked);
            messanger.Subscribe(AppMessages.LockTimeChanged, this, OnLocktimeChanged);
            messanger.Subscribe(AppMessages.LockStateChanged, this, OnLockStateChanged);
            messanger.Subscribe(AppMessages.AppDeactivatingTimer, this, OnAppLock);
            messanger.Subscribe(AppMessages.LockOnSleepChanged, this, OnLockOnSleepChanged);
            _timer.Tick += new EventHandler(OnDispatcherTimer);
            _timer.Stop();

            // Class handlers apply to every Window of the application, including windows opened
            // later, so input in any window counts as activity.
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseDownEvent, new MouseButtonEventHandler(this.OnPreviewMouseDown));
            EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(this.OnPreviewKeyDown));
            EventManager.RegisterClassHandler(typeof(Window), UIElement.MouseWheelEvent, new MouseWheelEventHandler(this.OnMouseWheel));
        }

        /// <summary>
        /// Attaches the session-switch handler when "lockOnSleep" is true and detaches it
        /// otherwise. Callers run it after StopIntercept, which always detaches, so sleep locking
        /// follows its own setting. Exceptions are swallowed, leaving the subscription as it was.
        /// </summary>
        private void OnLockOnSleepChanged()
        {
            try
            {
                onSleep = settings.Get("lockOnSleep", false);
                if (onSleep)
                {
                    SystemEvents.SessionSwitch += sessionSwitchEventHandler;
                }
                else
                {
                    SystemEvents.SessionSwitch -= sessionSwitchEventHandler;
                }
            }
            catch
            {

            }
        }

        private void OnAppLock()
        {
            Locked = true;
        }

        /// <summary>
        /// When locking is turned off, StopIntercept also drops the session handler, so
        /// OnLockOnSleepChanged runs afterwards to reattach it if "lockOnSleep" is still on.
        /// </summary>
        private void OnLockStateChanged()
        {
            this.handle = settings.Get("lockState", false);
            if (handle)
            {
                StartIntercept();
            }
            else
            {
                StopIntercept();
                OnLockOnSleepChanged();
            }
        }

        /// <summary>
        /// Values under 15 leave the timer untouched. Otherwise the timer is stopped, its Interval
        /// is set, and it is started again only while handle is true; for a "lockTime" of 60 the
        /// countdown restarts at 60 seconds.
        /// </summary>
        private void OnLocktimeChanged()
        {
            var locktime = settings.Get("lockTime", 0);
            if (locktime >= 15)
            {
                _timer.Stop();
                _timer.Interval = TimeSpan.FromSeconds(locktime);
                if (handle)
                {
                    _timer.Start();
                }
            }
        }

        /// <summary>
        /// Stops the countdown, then reapplies "lockOnSleep", because StopIntercept detached the
        /// session handler.
        /// </summary>
        private void OnAppLogout()
        {
            StopIntercept();
            OnLockOnSleepChanged();
        }

        /// <summary>
        /// Fires once per idle Interval. The timer keeps running after the first lock, so later
        /// ticks return early until Locked is cleared.
        /// </summary>
        private void OnDispatcherTimer(object sender, EventArgs e)
        {
            if (Locked || !handle)
            {
                return;
            }
            messanger.SendEx(AppMessages.AppDeactivatingTimer);
            Locked = true;
        }

        private void OnAppUnlocked()
        {
            Locked = false;
        }
        /// <summary>
        /// Clears Locked, starts or stops the timer from "lockState", and applies "lockOnSleep"
        /// last so the session handler reflects that setting even after StopIntercept.
        /// </summary>
        private void OnAppLogin()
        {
            Locked = false;
            // Removing before adding keeps a single StateChanged subscription on the main window
            // across repeated logins.
            Application.Current.MainWindow.StateChanged -= OnMainWindowStateChanged;
            Application.Current.MainWindow.StateChanged += OnMainWindowStateChanged;
            handle = settings.Get<bool>("lockState", false);
            if (handle)
            {
                StartIntercept();
            }
            else
            {
                StopIntercept();
            }
            OnLockOnSleepChanged();
        }

        /// <summary>
        /// Only lock, logoff, remote connect and remote-control switches broadcast
        /// AppDeactivatingTimer; all other reasons have no effect. This class also subscribes to
        /// that message, and OnAppLock then sets Locked.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            switch (e.Reason)
            {
                case SessionSwitchReason.SessionLock:
                    messanger.SendEx(AppMessages.AppDeactivatingTimer);
                    break;

                case SessionSwitchReason.SessionUnlock:
                    break;

                case SessionSwitchReason.SessionLogoff:
                    messanger.SendEx(AppMessages.AppDeactivatingTimer);
                    break;

                case SessionSwitchReason.SessionLogon:
                    break;

                case SessionSwitchReason.ConsoleConnect:
                    break;

                case SessionSwitchReason.ConsoleDisconnect:
                    break;

                case SessionSwitchReason.RemoteConnect:
                    messanger.SendEx(AppMessages.AppDeactivatingTimer);
                    break;

                case SessionSwitchReason.RemoteDisconnect:
                    break;

                case SessionSwitchReason.SessionRemoteControl:
                    messanger.SendEx(AppMessages.AppDeactivatingTimer);
                    break;
            }
        }
        /// <summary>
        /// Prompts for Windows Hello verification only when KeyCredentialManager reports support;
        /// the method ends the same way whether or not the user is verified, and returns no
        /// outcome.
        /// </summary>
        public async Task TestWindowsHello()
        {
            var isAvailable = await Windows.Security.Credentials.KeyCredentialManager.IsSupportedAsync();
            if (isAvailable)
            {
                var result = await Windows.Security.Credentials.UI.UserConsentVerifier.RequestVerificationAsync("passwarden");
                switch (result)
                {
                    case Windows.Security.Credentials.UI.UserConsentVerificationResult.Verified:
                        break;
                    default:
                        return;
                }
            }
        }

        /// <summary>
        /// Starts the timer only for a "lockTime" of 14 seconds or more; with a lower value,
        /// including the default 0, the timer is left as it was. The session handler is not touched
        /// here.
        /// </summary>
        private void StartIntercept()
        {

            var locktime = settings.Get("lockTime", 0);
            if (locktime < 14)
            {
                return;
            }
            _timer.Interval = TimeSpan.FromSeconds(locktime);
            _timer.Start();
        }

        private void OnMainWindowStateChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Static, so one count of pending input events is shared by all three input handlers and
        /// by every instance of this class.
        /// </summary>
        private static int c = 0;
        /// <summary>
        /// Debounces input: each event raises c, waits 200 ms and lowers it, and only the event
        /// that brings c back to 0 restarts the timer. Example: three clicks 50 ms apart raise c to
        /// 3; the first two wake to 2 and 1 and return, and the third wakes to 0 and restarts the
        /// full Interval. A stopped timer stays stopped.
        /// </summary>
        private async void OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            c++;
            await Task.Delay(200);
            if (--c == 0)
            {
                if (!_timer.IsEnabled)
                {
                    return;
                }
                _timer.Stop();
                _timer.Start();
            }
        }

        /// <summary>
        /// Same debounce as OnPreviewMouseDown on the same counter, so wheel and click activity
        /// combine into a single restart.
        /// </summary>
        private async void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            c++;
            await Task.Delay(200);
            if (--c == 0)
            {
                if (!_timer.IsEnabled)
                {
                    return;
                }
                _timer.Stop();
                _timer.Start();
            }
        }

        /// <summary>
        /// Same debounce for key presses; the preview event tunnels, so it arrives even when a
        /// control later handles the key.
        /// </summary>
        private async void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            c++;
            await Task.Delay(200);
            if (--c == 0)
            {
                if (!_timer.IsEnabled)
                {
                    return;
                }
                _timer.Stop();
                _timer.Start();
            }
        }

        private void Current_Activated(object sender, EventArgs e)
        {
        }

        private async void Current_Deactivated(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Stops the countdown and detaches the session handler, so callers that want sleep locking
        /// kept must call OnLockOnSleepChanged afterwards.
        /// </summary>
        private void StopIntercept()
        {
            _timer.Stop();
            SystemEvents.SessionSwitch -= sessionSwitchEventHandler;
        }
    }
}
