/*
 * Two UI themes; Light is the zero default value.
 */
namespace Passwarden.App.AppServices
{
    public enum Theme
    {
        Light,
        Dark
    }
}
