/*
 * Notification kinds; Info is the zero default value.
 */
namespace Passwarden.App.Models
{
    public enum NotificationType
    {
        Info,
        Invite,
        Share,
        SB,
        Family
    }
}
