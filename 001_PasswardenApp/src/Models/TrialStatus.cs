/*
 * Account status: Trial, Premium or Lifetime; Trial is the zero default.
 */
namespace Passwarden.App.Models
{
    public enum TrialStatus
    {
        Trial,
        Premium,
        Lifetime
    }
}
