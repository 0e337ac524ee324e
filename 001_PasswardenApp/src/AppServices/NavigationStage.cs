/*
 * Navigation stages with fixed values 0 to 3, and None last at 3.
 */
namespace Passwarden.App.AppServices
{
    public enum NavigationStage
    {
        ExternalPages = 0,
        ShellPages = 1,
        MasterPage = 2,
        None = 3
    }
}
