/*
 * Sync states: Good, Bad or Updating; Good is the zero default.
 */
namespace Passwarden.App.Models
{
    public enum SyncStatus
    {
        Good,
        Bad,
        Updating
    }
}
