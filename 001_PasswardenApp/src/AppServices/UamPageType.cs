/*
 * Three account pages: Welcome, Login and Registration, in that value order.
 */
namespace Passwarden.App.AppServices
{
    public enum UamPageType
    {
        Welcome,
        Login,
        Registration
    }
}
