/*
 * Callback with a message and a code that defaults to -1.
 */
namespace Passwarden.App.Helpers
{
    public delegate void ErrorInfoDialogDelegate(string message, int code = -1);
}
