/*
 * Request overlay state. Start it with a text, update the text, or mark the request bad with a
 * retry action, then end it. The read-only properties hold the text, the requesting and
 * bad-request flags, and that action.
 */
using System;

namespace Passwarden.App.AppServices
{
    public interface IBlurRequestUIService
    {
        string RequestText { get; }

        bool IsBlurRequesting { get; }

        bool IsBadRequest { get; }

        Action RetryAction { get; }

        void StartRequestUIUpdate(string requestText);

        void UpdateRequestUIUpdate(string requestText, bool retryUpdate = false);

        void BadRequestUIUpdate(string requestText, Action retryAction);

        void EndRequestUIUpdate();
    }
}
