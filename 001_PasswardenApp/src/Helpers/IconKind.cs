/*
 * Icon size and placement variants; Big is the zero default.
 */
namespace Passwarden.App.Helpers
{
    public enum IconKind
    {
        Big,
        Small,
        Side,
        SideRight
    }
}
