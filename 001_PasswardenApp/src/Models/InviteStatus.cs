/*
 * Invite states; None is -1 and no member is 0, the default value.
 */
namespace Passwarden.App.Models
{
    public enum InviteStatus
    {
        None = -1,
        NotInPw = 1,
        Pending = 2,
        InviteSent = 3,
        Confirmed = 4
    }
}
