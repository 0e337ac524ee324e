/*
 * Holds the state of a blurred-screen request overlay (text, busy flag, error flag, retry action)
 * and sends a messenger message after each change so listeners can re-read the properties. Callers
 * go through StartRequestUIUpdate, optional UpdateRequestUIUpdate calls, BadRequestUIUpdate when a
 * request fails, UpdateRequestUIUpdate with retryUpdate true when retrying, and EndRequestUIUpdate
 * to clear everything.
 */
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using System;

namespace Passwarden.App.AppServices
{
    public class BlurRequestUIService : IBlurRequestUIService
    {
        private IMessenger messenger;
        /// <summary>
        /// Text shown before the last failure, kept by BadRequestUIUpdate so a retry can put it
        /// back.
        /// </summary>
        private string retryRequestText;

        public string RequestText { get; private set; }
        public bool IsBlurRequesting { get; private set; }
        public bool IsBadRequest { get; private set; }
        public Action RetryAction { get; private set; }

        public BlurRequestUIService(IMessenger messenger)
        {
            this.messenger = messenger;
        }

        public void StartRequestUIUpdate(string requestText)
        {
            IsBlurRequesting = true;
            RequestText = requestText;

            messenger.SendEx(AppMessages.BlurScreenRequestUIStarted);
        }

        public void UpdateRequestUIUpdate(string requestText, bool retryUpdate = false)
        {
            IsBlurRequesting = true;
            if (retryUpdate)
            {
                IsBadRequest = false;
                // The requestText argument is ignored here; until BadRequestUIUpdate has run, the
                // saved text is still null.
                RequestText = retryRequestText;
            }
            else
            {
                RequestText = requestText;
            }

            messenger.SendEx(AppMessages.BlurScreenRequestUIUpdated);
        }

        public void BadRequestUIUpdate(string requestText, Action retryAction)
        {
            IsBlurRequesting = false;
            // Saved before RequestText is overwritten with the error text, so the order of these
            // two lines matters.
            retryRequestText = RequestText;
            IsBadRequest = true;
            RequestText = requestText;
            RetryAction = retryAction;

            messenger.SendEx(AppMessages.BlurScreenRequestUIUpdated);
        }

        public void EndRequestUIUpdate()
        {
            RetryAction = null;
            RequestText = null;
            IsBlurRequesting = false;
            IsBadRequest = false;

            messenger.SendEx(AppMessages.BlurScreenRequestUIEnded);
        }
    }
}
