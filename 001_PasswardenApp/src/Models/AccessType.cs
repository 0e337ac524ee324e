/*
 * Vault access levels with fixed values, from VIEWER at 0 up to OWNER at 3.
 */
namespace Passwarden.App.Models
{
    public enum AccessType
    {
        VIEWER = 0,
        EDITOR = 1,
        ADMIN = 2,
        OWNER = 3
    }
}
