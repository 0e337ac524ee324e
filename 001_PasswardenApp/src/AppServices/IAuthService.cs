/*
 * Login entry points: an async start of the login process and a synchronous jump to the
 * registration confirmation page.
 */
using System.Threading.Tasks;

namespace Passwarden.App.AppServices
{
    public interface IAuthService
    {
        string LastUAMOpenedPage { get; }

        void NavigateToRegConfirmationPage();

        Task StartLoginProcess();
    }
}
