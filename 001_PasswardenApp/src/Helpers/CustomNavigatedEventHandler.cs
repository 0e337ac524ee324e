/*
 * Delegate for navigation events, taking one CustomNavigationArgs value.
 */
namespace Passwarden.App.Helpers
{
    public delegate void CustomNavigatedEventHandler(CustomNavigationArgs e);
}
