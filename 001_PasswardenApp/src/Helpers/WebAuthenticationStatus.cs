/*
 * Web authentication outcomes: success, error or canceled.
 */
namespace Passwarden.App.Helpers
{
    public enum WebAuthenticationStatus
    {
        Success,
        Error,
        Canceled
    }
}
