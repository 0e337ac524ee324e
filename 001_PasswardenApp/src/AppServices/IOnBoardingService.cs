/*
 * Onboarding state and steps. Read-only flags report progress and the last step, while
 * IsOnBoardingBarVisible, IsDialogOpenNow and PreventFinishDialog can be set from outside.
 * InitializedVisualMask takes a Panel and the mask for it. ShowOnBoardingDialog's
 * isRepeatedOnBoarding flag defaults to false.
 */
using System.Threading.Tasks;
using System.Windows.Controls;
using Passwarden.App.Models;

namespace Passwarden.App.AppServices
{
    public interface IOnBoardingService
    {
        int LastBoardingStep { get; }
        bool IsExampleRecordCreationInProgress { get; }
        bool IsOnBoardingFinishedShown { get; }
        bool IsOnBoardingDialogWasOpen { get; }
        bool IsOnBoardingBarVisible { get; set; }
        bool IsDialogOpenNow { get; set; }
        bool PreventFinishDialog { get; set; }
        OnBoardingVisualMask VisualMask { get; }

        Task ShowOnBoardingDialog(bool isRepeatedOnBoarding = false);

        void InitializedVisualMask(Panel container, OnBoardingVisualMask onBoardingVisualMask);

        Task ExampleRecordCreationEnd(bool isCompleted);

        Task RepeatOnBoarding();

        Task OnVaultsInitialized();

        Task EndOnboardingByUser();
    }
}
