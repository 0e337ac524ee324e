using System.Windows;
using System.Windows.Controls;
using Passwarden.App.ViewModels;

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

        private async void VaultName_LostFocus(object sender, RoutedEventArgs e)
        {
            await ((VaultGridViewModel)DataContext).ChangeVaultName(((TextBox)sender).Text);
        }

        private void AccessType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection only shows the user's access.
            if (e.RemovedItems.Count > 0)
            {
                ((VaultGridViewModel)DataContext).UserAccessTypeChangedCommand.Execute(((FrameworkElement)sender).DataContext);
            }
        }
    }
}
