/*
 * Results of checks made before a request; None is the zero default.
 */
namespace Passwarden.App.Helpers
{
    public enum BeforeRequestValidationResult
    {
        None,
        PasswordsNotEqual,
        ContainsInvalidSymbol,
        PasswordsEqual
    }
}
