/*
 * A selectable vault entry for a list. Name and IsSelected go through the base Set helper, while
 * VaultUUID and Permission are plain properties.
 */
using Passwarden.App.Helpers;

namespace Passwarden.App.Models {
    public class SelectedVaultName : PropertyChangedBase {
        private string name;
        private bool isSelected;
        public string Name { get { return name; } set { this.Set(ref name, value, "Name"); } }
        public bool IsSelected { get { return isSelected; } set { this.Set(ref isSelected, value, "IsSelected"); } }
        
        public string VaultUUID { get; set; }
        public ulong Permission { get; set; }
    }
}
