/*
 * Start and end pair for request UI. Ending is async and may carry an error message, a code
 * (default -1) and a title.
 */
using System.Threading.Tasks;
using Passwarden.App.Helpers;

namespace Passwarden.App.AppServices
{
    public interface IRequestUIService
    {
        event ErrorInfoDialogDelegate ErrorDialogClosed;

        bool IsRequesting { get; }

        void StartRequestUIUpdate();

        Task EndRequestUIUpdate(string errorMessage = null, int code = -1, string title = null);
    }
}
