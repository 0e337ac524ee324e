/*
 * NotChanged is zero, so an unset field reads NotChanged rather than Valid.
 */
namespace Passwarden.App.Models
{
    // Validation Status
    public enum ValidationStatus
    {
        NotChanged,
        Valid,
        Invalid
    }
}
