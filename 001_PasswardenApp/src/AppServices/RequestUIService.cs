/*
 * Tracks whether a server request is running and broadcasts RequestUIUpdated through the messenger
 * each time that flag flips. StartRequestUIUpdate sets the flag. EndRequestUIUpdate clears it and,
 * when given an error message, shows an InfoDialog and raises ErrorDialogClosed after the dialog's
 * closing animation.
 */
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using System.Threading.Tasks;
using Passwarden.App.Views;

namespace Passwarden.App.AppServices
{
    public class RequestUIService : IRequestUIService
    {
        public bool IsRequesting { get; private set; }
        private IMessenger messenger;

        public event ErrorInfoDialogDelegate ErrorDialogClosed;

        public RequestUIService(IMessenger messenger)
        {
            this.messenger = messenger;
        }

        public void StartRequestUIUpdate()
        {
            IsRequesting = true;
            messenger.SendEx(AppMessages.RequestUIUpdated);
        }

        public async Task EndRequestUIUpdate(string errorMessage = null, int code = -1, string title = null)
        {
            // The flag is cleared and the update sent before any dialog appears, so the UI
            // unblocks at once. The returned task completes only after ShowAsync finishes. A null
            // or empty message skips both the dialog and the event.
            IsRequesting = false;
            messenger.SendEx(AppMessages.RequestUIUpdated);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                var dialog = new InfoDialog(errorMessage, code, title);
                dialog.AfterClosedAnimation += delegate ()
                {
                    ErrorDialogClosed?.Invoke(errorMessage, code);
                };
                await dialog.ShowAsync();
            }
        }
    }
}
