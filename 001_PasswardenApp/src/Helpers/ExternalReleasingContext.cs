/*
 * Holds a selection as plain settable properties: a vault UUID, item and option titles, and two
 * selection flags.
 */
namespace Passwarden.App.Helpers
{
    public class ExternalReleasingContext
    {
        public string SelectedVaultUUID { get; set; }

        public string SelectedItemTitle { get; set; }

        public string SelectedOptionsItemTitle { get; set; }

        public bool IsOptionSelected { get; set; }

        public bool IsVaultsSelected { get; set; }
    }
}
