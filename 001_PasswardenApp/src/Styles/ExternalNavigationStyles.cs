using System.Windows;

namespace Passwarden.App.Styles
{
    /// <summary>
    /// Styles of the side menu. firstTime tells ExternalNavigationViewModel that no menu entry has
    /// been highlighted yet since the vaults were (re)initialized.
    /// </summary>
    public partial class ExternalNavigationStyles : ResourceDictionary
    {
        public static bool firstTime = true;
    }
}
