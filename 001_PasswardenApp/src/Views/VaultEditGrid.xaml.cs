using System.Windows.Controls;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for VaultEditGrid.xaml: the frame of a vault entry (VaultGridViewModel),
    /// its members and invites, or its trash actions.
    /// </summary>
    public partial class VaultEditGrid : Grid
    {
        public VaultEditGrid()
        {
            InitializeComponent();
        }
    }
}
