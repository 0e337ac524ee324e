/*
 * Two states for a dated item: still Expiring, or already Expired.
 */
namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public enum ExpiringState
    {
        Expiring,
        Expired
    }
}
