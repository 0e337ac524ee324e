using System.Windows.Controls;

namespace Passwarden.App.Views
{
    /// <summary>
    /// The family-invitation entry's frame: its title and text.
    /// </summary>
    public partial class NotificationFamilyGrid : Grid
    {
        public NotificationFamilyGrid()
        {
            InitializeComponent();
        }
    }
}
