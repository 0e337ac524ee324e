/*
 * Login contexts, with None as the zero default value.
 */
namespace Passwarden.App.AppServices
{
    public enum SocialContext
    {
        None,
        GoogleContext,
        FacebookContext,
        OneTimePassword
    }
}
