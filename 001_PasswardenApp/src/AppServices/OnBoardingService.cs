/*
 * Keeps onboarding progress in settings and decides when the onboarding dialog, the onboarding bar
 * and the example-record mask appear. After vaults load, OnVaultsInitialized restores the
 * persisted step and flags on the first run after login and asks DialogsManager to start the
 * onboarding dialog when needed. ShowOnBoardingDialog runs the dialog, stores the step it reached,
 * and can hand over to example-record creation. That shows a mask overlay until
 * ExampleRecordCreationEnd hides it and records completion as step 6. InitializedVisualMask must
 * run before any mask method, because those use the window, container and mask it stores; logout
 * resets progress so the next login starts again.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MetroLog;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace Passwarden.App.AppServices
{
    public class OnBoardingService : PropertyChangedBase, IOnBoardingService
    {
        MetroLog.ILogger Logger => LogManagerFactory.DefaultLogManager.GetLogger<InternalCollectionContainer>();
        private readonly IMessenger messenger;
        private readonly ISettings settings;
        private readonly IVaultsService vaultsService;
        private readonly IShellNavigationService shellNavigationService;
        private readonly IExternalNavigationService externalNavigationService;
        private readonly ITrialService trialService;

        private SizeChangedEventHandler onMainScreenSizeChanged;

        private Window window;
        private Panel maskContainer;

        /// <summary>
        /// Onboarding step reached, where 1 is the start and 6 marks completion. The setter
        /// persists every assignment to "lastOnBoardingStep", while OnVaultsInitialized loads the
        /// field directly so that reading does not write back.
        /// </summary>
        private int lastBoardingStep;
        public int LastBoardingStep
        {
            get
            {
                return lastBoardingStep;
            }
            set
            {
                lastBoardingStep = value;
                settings.Set("lastOnBoardingStep", lastBoardingStep);
            }
        }

        /// <summary>
        /// Persisted like LastBoardingStep; once true, the bar stays hidden and
        /// ShowOnBoardingDialog skips non-repeated runs past step 5.
        /// </summary>
        private bool isOnBoardingFinishedShown;
        public bool IsOnBoardingFinishedShown
        {
            get
            {
                return isOnBoardingFinishedShown;
            }
            private set
            {
                isOnBoardingFinishedShown = value;
                settings.Set("onBoardingFinishedShown", isOnBoardingFinishedShown);
            }
        }

        /// <summary>
        /// Set before the dialog is shown and cleared only when it closes without being aborted, so
        /// a true value at the next vault initialization starts the dialog again.
        /// </summary>
        private bool isOnBoardingDialogWasOpen;
        public bool IsOnBoardingDialogWasOpen
        {
            get
            {
                return isOnBoardingDialogWasOpen;
            }
            private set
            {
                isOnBoardingDialogWasOpen = value;
                settings.Set("onBoardingDialogWasOpen", isOnBoardingDialogWasOpen);
            }
        }

        public bool IsTrialStarted { get; set; }

        public bool IsExampleRecordCreationInProgress { get; private set; }

        /// <summary>
        /// Read once by ExampleRecordCreationEnd: one completed example skips the follow-up dialog,
        /// and the flag then goes back to false.
        /// </summary>
        public bool PreventFinishDialog { get; set; }

        public OnBoardingVisualMask VisualMask { get; private set; }

        private bool isOnBoardingBarVisible;
        public bool IsOnBoardingBarVisible
        {
            get
            {
                return isOnBoardingBarVisible;
            }
            set
            {
                Set(ref isOnBoardingBarVisible, value);
            }
        }

        public OnBoardingService(IMessenger messenger, ISettings settings, IVaultsService vaultsService, IShellNavigationService shellNavigationService, IExternalNavigationService externalNavigationService, ITrialService trialService)
        {
            this.messenger = messenger;
            this.settings = settings;
            this.vaultsService = vaultsService;
            this.trialService = trialService;
            this.externalNavigationService = externalNavigationService;
            this.shellNavigationService = shellNavigationService;

            this.shellNavigationService.PartChanged += ShellNavigationService_PartChanged;

            this.messenger.Subscribe(AppMessages.Logout, this, OnLogout);
        }

        private bool isFirstVaultsInitializedAfterLogin = true;
        /// <summary>
        /// On the first call after login, it normalizes settings and loads the fields. Example: a
        /// fresh account loads step 1 with both flags false, so the dialog-open flag is set true,
        /// the bar is hidden and the dialog is started. Later calls start the dialog only when that
        /// flag is still set, or when onboarding is unfinished at step 4. Exceptions are swallowed;
        /// if one is thrown before the last line, the next call is again treated as the first.
        /// </summary>
        public async Task OnVaultsInitialized()
        {
            try
            {
                await SimpleIoc.Default.GetInstance<AccountService>().UpdateAccountStatusAsync();
                if (isFirstVaultsInitializedAfterLogin)
                {
                    InitOnBoardingSettings();
                    lastBoardingStep = settings.Get<int>("lastOnBoardingStep", 1);
                    isOnBoardingFinishedShown = settings.Get<bool>("onBoardingFinishedShown", false);
                    isOnBoardingDialogWasOpen = settings.Get<bool>("onBoardingDialogWasOpen", false);

                    if (isFirstVaultsInitializedAfterLogin && LastBoardingStep == 1 && !IsOnBoardingFinishedShown)
                        IsOnBoardingDialogWasOpen = true;
                }

                // The bar shows only while onboarding is neither finished nor pending in a dialog.
                IsOnBoardingBarVisible = !IsOnBoardingFinishedShown && !IsOnBoardingDialogWasOpen;

                if (IsOnBoardingDialogWasOpen || !isOnBoardingFinishedShown && (isFirstVaultsInitializedAfterLogin || LastBoardingStep == 4))
                    await SimpleIoc.Default.GetInstance<DialogsManager>().StartSomeDialog(DialogType.Onboarding, IsOnBoardingFinishedShown);

                isFirstVaultsInitializedAfterLogin = false;
            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Normalizes stored values before they are read: a stored step of 0 becomes 1, and missing
        /// flags become false. Errors are ignored so loading continues with the defaults.
        /// </summary>
        private void InitOnBoardingSettings()
        {
            try
            {
                if (settings.Get<int>("lastOnBoardingStep", 1) == 0)
                    settings.Set("lastOnBoardingStep", 1);

                if (settings.Get<object>("onBoardingFinishedShown") == null)
                    settings.Set("onBoardingFinishedShown", false);

                if (settings.Get<object>("onBoardingDialogWasOpen") == null)
                    settings.Set("onBoardingDialogWasOpen", false);
            }
            catch(Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes through the setters so the reset reaches settings, and rearms the
        /// first-initialization path for the next login.
        /// </summary>
        private void OnLogout()
        {
            LastBoardingStep = 1;
            IsOnBoardingFinishedShown = false;
            IsOnBoardingDialogWasOpen = false;
            isFirstVaultsInitializedAfterLogin = true;
        }

        /// <summary>
        /// Leaving the External part hides the mask and ends example creation in the internal view.
        /// </summary>
        private void ShellNavigationService_PartChanged(ShellNavigationPart prevPart, ShellNavigationPart curPart)
        {
            if (prevPart == ShellNavigationPart.External)
                HideMask();
        }

        /// <summary>
        /// Stores the overlay parts and the main window for the mask methods. The resize handler is
        /// built here but only attached by ShowMask. Its captured counter debounces resizes: in a
        /// burst of SizeChanged events, only the one whose 20 ms wait ends with the counter at 0
        /// resizes the main mask to the window.
        /// </summary>
        public void InitializedVisualMask(Panel container, OnBoardingVisualMask onBoardingVisualMask)
        {
            maskContainer = container;
            VisualMask = onBoardingVisualMask;
            window = Application.Current.MainWindow;

            int sizeChangedDebounce = 0;
            onMainScreenSizeChanged = async (s, e) =>
            {
                sizeChangedDebounce++;
                await Task.Delay(20);
                if (--sizeChangedDebounce != 0)
                    return;

                onBoardingVisualMask.MainMask.Rect = new Rect(0, 0, window.ActualWidth, window.ActualHeight);
            };
        }

        /// <summary>
        /// Does nothing while the trial page is open. If the navigation selection is not a vault
        /// list item, it selects the default vault and waits 100 ms, then marks creation in
        /// progress just before ShowMask.
        /// </summary>
        private async Task ExampleRecordCreationStart()
        {
            if (trialService.IsTrialPageOpen)
                return;

            ResetMask();

            var navigationView = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

            if (!(navigationView.SelectedItem is ExternalNavigationVaultsListItem))
            {
                var defaultVault = vaultsService.Vaults.FirstOrDefault(cur => cur.IsDefault);
                navigationView.ChangeSelectedVaultExternal(defaultVault);

                await Task.Delay(100);
            }

            IsExampleRecordCreationInProgress = true;

            ShowMask();
        }

        /// <summary>
        /// A completed example records step 6, hides the bar and, unless PreventFinishDialog is
        /// set, starts the onboarding dialog without awaiting it; PreventFinishDialog is cleared
        /// after one use. A cancelled example shows the bar again.
        /// </summary>
        public async Task ExampleRecordCreationEnd(bool isCompleted)
        {
            IsExampleRecordCreationInProgress = false;
            HideMask();

            if (isCompleted)
            {
                IsOnBoardingBarVisible = false;
                LastBoardingStep = 6;

                if (!PreventFinishDialog)
                    SimpleIoc.Default.GetInstance<DialogsManager>().StartSomeDialog(DialogType.Onboarding);
                else
                    PreventFinishDialog = false;
            }
            else
            {
                IsOnBoardingBarVisible = true;
            }
        }

        /// <summary>
        /// Sets both persisted flags true; the bar is left as it is until OnVaultsInitialized
        /// recomputes it from these flags.
        /// </summary>
        public async Task EndOnboardingByUser()
        {
            IsOnBoardingDialogWasOpen = true;
            IsOnBoardingFinishedShown = true;
        }

        #region Mask visual logic

        /// <summary>
        /// Returns the overlay to its default layout: the main mask covers the whole window, the
        /// tip position is cleared, the arrow margin and columns are reset, and the Next button is
        /// hidden. Detaching the resize handler here keeps ShowMask's attach from adding a second
        /// subscription.
        /// </summary>
        private void ResetMask()
        {
            VisualMask.MainMask.Rect = new Rect(0, 0, window.ActualWidth, window.ActualHeight);
            VisualMask.TipContainer.ClearValue(Canvas.LeftProperty);
            VisualMask.TipContainer.ClearValue(Canvas.RightProperty);
            VisualMask.TipContainer.ClearValue(Canvas.BottomProperty);
            VisualMask.TipContainer.ClearValue(Canvas.TopProperty);
            VisualMask.TipArrow.Margin = new Thickness(0, 30, 10, 0);
            VisualMask.TipNextButton.Visibility = Visibility.Hidden;
            Grid.SetColumn(VisualMask.TipArrow, 0);
            Grid.SetColumn(VisualMask.TipTextBlockBorder, 1);

            window.SizeChanged -= onMainScreenSizeChanged;
        }

        private void HideMask()
        {
            window.SizeChanged -= onMainScreenSizeChanged;
            maskContainer.Visibility = Visibility.Hidden;
            window.FindVisualChild<InternalNavigationView>()?.EndExampleRecordCreation();
        }

        /// <summary>
        /// Attaches the resize handler so the mask follows the window, and hands the mask to the
        /// internal navigation view when one is found in the window's visual tree.
        /// </summary>
        private void ShowMask()
        {
            window.SizeChanged += onMainScreenSizeChanged;
            maskContainer.Visibility = Visibility.Visible;
            window.FindVisualChild<InternalNavigationView>()?.InitExampleRecordCreation(VisualMask);
        }
        #endregion

        public bool IsDialogOpenNow
        {
            get
            {
                return isDialogOpenNow;
            }
            set
            {
                Set(ref isDialogOpenNow, value);
            }
        }
        private bool isDialogOpenNow = false;
        private bool lastIsRepeatedOnBoarding;
        /// <summary>
        /// Returns without showing anything when the trial page is open, or when onboarding is
        /// finished past step 5 and neither this call nor a pending repeated run asks for it. If
        /// the subscription-ended dialog is open, nothing is shown, but CurrentOpenedDialog is
        /// still reset to None.
        /// </summary>
        public async Task ShowOnBoardingDialog(bool isRepeatedOnBoarding = false)
        {
            if (trialService.IsTrialPageOpen || (LastBoardingStep > 5 && isOnBoardingFinishedShown && !isRepeatedOnBoarding && !lastIsRepeatedOnBoarding))
                return;

            if (!SimpleIoc.Default.GetInstance<DialogsManager>().IsSubscriptionEndendDialogOpened)
            {
                IsOnBoardingBarVisible = false;
                // Marked before showing, so an aborted dialog leaves the flag set.
                IsOnBoardingDialogWasOpen = true;
                var onBoardingDialog = new OnBoardingDialog(LastBoardingStep);

                isDialogOpenNow = true;
                await onBoardingDialog.ShowAsync();

                if (!onBoardingDialog.WasAborted)
                    IsOnBoardingDialogWasOpen = false;

                SimpleIoc.Default.GetInstance<SettingsViewModel>().UpdateAutoLockValue();
                // The step comes from the dialog result and falls back to 1 when there is none.
                LastBoardingStep = onBoardingDialog.ResultObject?.CurStep ?? 1;

                // Step 6 finishes onboarding. A repeated run neither sets the finished flag nor
                // resends OnBoardingFinished, and the repeated marker is cleared.
                if (LastBoardingStep == 6)
                {
                    if (!lastIsRepeatedOnBoarding)
                    {
                        IsOnBoardingFinishedShown = true;
                        IsOnBoardingBarVisible = false;
                        messenger.SendEx(AppMessages.OnBoardingFinished);
                    }

                    lastIsRepeatedOnBoarding = false;
                }

                // lastIsRepeatedOnBoarding carries a repeated run across example creation.
                // Example: RepeatOnBoarding opens the dialog as repeated and the user starts the
                // example, so the marker becomes true. When this method runs again after the
                // example reaches step 6, the guard above does not return, and step 6 does not
                // resend OnBoardingFinished.
                if (onBoardingDialog.ResultObject?.IsExampleCreationStarted ?? false)
                {
                    if (isRepeatedOnBoarding)
                        lastIsRepeatedOnBoarding = true;

                    await ExampleRecordCreationStart();
                }
                else if (!IsOnBoardingFinishedShown)
                    IsOnBoardingBarVisible = true;
                else
                    lastIsRepeatedOnBoarding = false;

                isDialogOpenNow = false;
            }
            SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
        }

        /// <summary>
        /// Rewinds to step 1 and asks DialogsManager to start the onboarding dialog, passing true
        /// as its second argument.
        /// </summary>
        public async Task RepeatOnBoarding()
        {
            LastBoardingStep = 1;
            await SimpleIoc.Default.GetInstance<DialogsManager>().StartSomeDialog(DialogType.Onboarding, true);
        }
    }
}
