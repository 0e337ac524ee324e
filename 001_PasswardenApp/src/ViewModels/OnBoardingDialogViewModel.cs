/*
 * Runs a stepped onboarding dialog whose buttons treat step 6 as the last. A static constructor
 * resolves the shared services once. The instance constructor attaches a new result object to the
 * dialog, loads the saved lock time and starting step, builds the dot and platform item arrays and
 * sets the buttons. Setting CurStep copies the step into the dialog result and saves it, so the
 * dialog must be assigned before CurStep. Next and Prev move between steps and refresh buttons and
 * dots, while Next on step 5 or 6 closes the dialog. Auto-lock changes wait one second before they
 * are saved and broadcast.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.AppServices;
using Passwarden.App.Models;
using static Passwarden.App.Models.Storage;
using System;
using System.Threading.Tasks;

namespace Passwarden.App.ViewModels
{
    public class OnBoardingDialogViewModel : ViewModelBase
    {
        /// <summary>
        /// Resolved once in the static constructor and shared by every instance of this view model.
        /// </summary>
        private static IMailingService mailingService;
        private static ITrialService trialService;
        private static ISettings settings;
        private static IMessenger messenger;

        private bool isUpdatingInBackground;

        private DialogBaseT<OnBoardingDialogResult> dialog;
        private TransitioningContentControl transitionControl;
        private bool isBackButtonVisible;
        private bool isLaterButtonVisible;
        private string nextButtonContent;
        /// <summary>
        /// Steps start at 1, and UpdateDotsByStep selects the first CurStep dots.
        /// </summary>
        private int curStep;
        private OnBoardingDotItem[] dotItems;
        private OnBoardingPlatformItem[] extensionItems;
        private OnBoardingPlatformItem[] platformItems;
        private IBlurRequestUIService blurRequestUIService;
        private int autoLockValue;
        /// <summary>
        /// Counts ChangeAutoLockTimer calls that are still waiting; only the call that brings it
        /// back to zero saves its value.
        /// </summary>
        private int autoLockDebounce;
        public bool IsUpdatingInBackground
        {
            get => isUpdatingInBackground;
            set => Set(ref isUpdatingInBackground, value);
        }
        public bool IsBackButtonVisible
        {
            get => isBackButtonVisible;
            set => Set(ref isBackButtonVisible, value);
        }
        public bool IsLaterButtonVisible
        {
            get => isLaterButtonVisible;
            set => Set(ref isLaterButtonVisible, value);
        }
        public string NextButtonContent
        {
            get => nextButtonContent;
            set => Set(ref nextButtonContent, value);
        }
        public int CurStep
        {
            get => curStep;
            set
            {
                // After the change notification, the step is written into dialog.ResultObject and
                // saved as "lastOnBoardingStep". This needs dialog and its ResultObject already
                // assigned, which the constructor does before it sets CurStep.
                Set(ref curStep, value);
                dialog.ResultObject.CurStep = curStep;
                settings.Set("lastOnBoardingStep", curStep, true, false);
            }
        }
        public OnBoardingDotItem[] DotItems
        {
            get => dotItems;
            set => Set(ref dotItems, value);
        }
        public OnBoardingPlatformItem[] ExtensionItems
        {
            get => extensionItems;
            set => Set(ref extensionItems, value);
        }
        public OnBoardingPlatformItem[] PlatformItems
        {
            get => platformItems;
            set => Set(ref platformItems, value);
        }
        public int AutoLockValue
        {
            get => autoLockValue;
            set
            {
                // The constructor's load of "lockTime" is the first assignment, and isAutoLockInit
                // skips it so the stored value is not written back or announced. Later values go
                // to ChangeAutoLockTimer, which is started but not awaited.
                Set(ref autoLockValue, value);

                if (isAutoLockInit)
                {
                    isAutoLockInit = false;
                    return;
                }
                ChangeAutoLockTimer(autoLockValue);
            }
        }

        /// <summary>
        /// True until the first AutoLockValue assignment uses it up.
        /// </summary>
        private bool isAutoLockInit = true;



        /// <summary>
        /// Runs before the first instance is built, so settings is ready when the instance
        /// constructor reads "lockTime".
        /// </summary>
        static OnBoardingDialogViewModel()
        {
            mailingService = SimpleIoc.Default.GetInstance<IMailingService>();
            trialService = SimpleIoc.Default.GetInstance<ITrialService>();
            settings = SimpleIoc.Default.GetInstance<ISettings>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
        }
        public OnBoardingDialogViewModel(DialogBaseT<OnBoardingDialogResult> dialog,
            TransitioningContentControl transitionControl,
            int curStep)
        {
            this.dialog = dialog;
            // The result object has to exist before the CurStep setter below writes into it.
            this.dialog.ResultObject = new OnBoardingDialogResult();

            this.AutoLockValue = settings.Get<int>("lockTime");

            this.transitionControl = transitionControl;
            // Assigning through the property saves the starting step at once.
            this.CurStep = curStep;

            DotItems = OnBoardingDotItem.GetDotItems();
            ExtensionItems = OnBoardingPlatformItem.GetExtensionItems();
            PlatformItems = OnBoardingPlatformItem.GetPlatformItems();

            // Both refreshes depend on CurStep and DotItems, which are set above.
            UpdateButtonsByStep();
            UpdateDotsByStep();

            IsUpdatingInBackground = false;

            blurRequestUIService = SimpleIoc.Default.GetInstance<IBlurRequestUIService>();
            // When the blur-ended message arrives, IsUpdatingInBackground is cleared; NextCommand
            // sets it when step 5 is held back by a blur request.
            messenger.Subscribe<AppMessages>(AppMessages.BlurScreenRequestUIEnded, this, PrevertMaskCreationBeforeBlurEnd, true);
        }

        void PrevertMaskCreationBeforeBlurEnd()
        {
            IsUpdatingInBackground = false;
        }


        private void UpdateButtonsByStep()
        {
            // Back is hidden on the first and last steps, and Later only on the last. For example,
            // step 1 gives Back hidden, Later shown and the Next label, while step 6 hides both
            // and shows the Finish label.
            IsBackButtonVisible = (CurStep != 1) && (CurStep != 6);
            IsLaterButtonVisible = (CurStep != 6);

            if (CurStep == 6)
            {
                NextButtonContent = "ONBOARDING_FINISH_BUTTON".GetLocalizedString();
            }
            else
            {
                NextButtonContent = "ONBOARDING_NEXT_BUTTON".GetLocalizedString();
            }
        }

        private void UpdateDotsByStep()
        {
            // Example with six dots and CurStep 3: indices 0, 1 and 2 are selected, and 3, 4 and 5
            // are not.
            for (int i = 0; i < DotItems.Length; i++)
            {
                if (i < CurStep)
                {
                    DotItems[i].ChangeStateToSelected();
                }
                else
                {
                    DotItems[i].ChangeStateToUnselected();
                }
            }
        }

        /// <summary>
        /// Each call adds one to the counter, waits a second and subtracts one. Only a call that
        /// finds the counter at zero saves and sends LockTimeChanged. Example: a value of 5 set at
        /// 0 s and 10 set at 0.4 s. The first call returns at 1 s with the counter at 1, and the
        /// second saves 10 at 1.4 s.
        /// </summary>
        private async Task ChangeAutoLockTimer(int newValue)
        {
            autoLockDebounce++;

            await Task.Delay(1000);

            autoLockDebounce--;

            if (autoLockDebounce != 0)
            {
                return;
            }

            settings.Set("lockTime", newValue);
            messenger.SendEx(AppMessages.LockTimeChanged);
        }

        public RelayCommand NextCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    SimpleIoc.Default.GetInstance<IBlurRequestUIService>();
                    // On step 5 while a blur request is still running, Next only sets the
                    // background flag and stays on the step; the blur-ended message clears the
                    // flag.
                    if (blurRequestUIService.IsBlurRequesting && CurStep == 5)
                    {
                        IsUpdatingInBackground = true;
                        return;
                    }
                    // Step 5 closes with IsExampleCreationStarted set to true, while step 6 closes
                    // without setting it.
                    if (CurStep == 5 || CurStep == 6)
                    {
                        if (CurStep == 5)
                        {
                            dialog.ResultObject.IsExampleCreationStarted = true;
                        }

                        dialog.Close();
                        return;
                    }
                    // The direction is set before the step changes, so the new step's content
                    // animates with it.
                    transitionControl.Transition = TransitionType.Left;
                    CurStep++;
                    UpdateButtonsByStep();
                    UpdateDotsByStep();
                });
            }
        }
        public RelayCommand PrevCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    transitionControl.Transition = TransitionType.Right;
                    // UpdateButtonsByStep hides the Back button on steps 1 and 6.
                    CurStep--;
                    UpdateButtonsByStep();
                    UpdateDotsByStep();
                });
            }
        }
        public RelayCommand LaterCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    try
                    {
                        dialog.Close();
                    }
                    catch (Exception e)
                    {
                    }
                });
            }
        }
        public RelayCommand ImportWizardCommand
        {
            get
            {
                return new RelayCommand(() =>
                {
                    // The handler unsubscribes itself first so it runs once. After the close
                    // animation ends, it clears the current dialog and then opens the import
                    // wizard.
                    async void onAfterClosedAnimation()
                    {
                        dialog.AfterClosedAnimation -= onAfterClosedAnimation;

                        DialogsManager dialogsManager = SimpleIoc.Default.GetInstance<DialogsManager>();
                        dialogsManager.CurrentOpenedDialog = DialogType.None;
                        await dialogsManager.StartSomeDialog(DialogType.ImportWizardFromOnbording, false);
                    }

                    // It subscribes before Close so the handler is in place when the close
                    // animation finishes.
                    dialog.AfterClosedAnimation += onAfterClosedAnimation;
                    dialog.Close();
                });
            }
        }
        public RelayCommand EndOnboardingCommand
        {
            get
            {
                return new RelayCommand(async () =>
                {
                    try
                    {
                        // The dialog closes only if EndOnboardingByUser finishes without throwing.
                        var onBoardingService = SimpleIoc.Default.GetInstance<IOnBoardingService>();
                        await onBoardingService.EndOnboardingByUser();
                        dialog.Close();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }



        public RelayCommand<OnBoardingPlatformItem> PlatformCommand
        {
            get
            {
                return new RelayCommand<OnBoardingPlatformItem>(async (platformItem) =>
                {
                    try
                    {
                        // Browser and web items open their Uri through the shell, and are skipped
                        // when it is empty. iOS, Android and macOS items are sent by mail, and
                        // other platform values do nothing.
                        switch (platformItem.Platform)
                        {
                            case PlatformEnum.Chrome:
                            case PlatformEnum.Firefox:
                            case PlatformEnum.Edge:
                            case PlatformEnum.WebApp:
                                if (string.IsNullOrEmpty(platformItem.Uri))
                                {
                                    return;
                                }
                                System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(platformItem.Uri));
                                break;
                            case PlatformEnum.iOS:
                            case PlatformEnum.Android:
                            case PlatformEnum.macOS:
                                await mailingService.SendPlatformMail(platformItem);
                                break;
                        }
                    }
                    catch (Exception)
                    {

                    }
                });
            }
        }




    }


}
