/*
 * Carries a step number and a flag for whether example creation started.
 */
namespace Passwarden.App.Models
{
    public class OnBoardingDialogResult
    {
        public int CurStep { set; get; }
        public bool IsExampleCreationStarted { set; get; }
    }
}
