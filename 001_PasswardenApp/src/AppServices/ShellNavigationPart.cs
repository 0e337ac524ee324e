/*
 * Two shell parts, Master and External, passed in shell part-change events.
 */
namespace Passwarden.App.AppServices
{
    public enum ShellNavigationPart
    {
        Master,
        External
    }
}
