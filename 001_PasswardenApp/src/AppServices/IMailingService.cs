/*
 * Async mail actions: feedback (optionally flagged negative), support mail, and a mail for one
 * onboarding platform item.
 */
using System.Threading.Tasks;
using Passwarden.App.Models;

namespace Passwarden.App.AppServices
{
    public interface IMailingService
    {
        Task SendLeaveFeedbackMail(bool negativeFeedback = false);

        Task SendSupportMail();

        Task SendPlatformMail(OnBoardingPlatformItem platform);
    }
}
