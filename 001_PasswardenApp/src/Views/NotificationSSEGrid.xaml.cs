using System.Windows;
using System.Windows.Controls;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// A stored notification's frame: its text, Remove, and the actions its kind offers.
    /// </summary>
    public partial class NotificationSSEGrid : Grid
    {
        public NotificationSSEGrid()
        {
            InitializeComponent();
        }

        /// <summary>
        /// A vault or family invite is accepted or declined; a changed access or a confirmed invite
        /// opens its vault.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            var type = (DataContext as NotificationSSEGridViewModel).Notification.RpcNotification.RpcType;
            if (type == "invite.confirmation" || type == "teams.slave.new_invite")
            {
                InviteButtons.Visibility = Visibility.Visible;
            }
            else if (type == "invite.updated")
            {
                OpenVaultButton.Visibility = Visibility.Visible;
            }
            else if (type == "invite.confirmed")
            {
                OpenButton.Visibility = Visibility.Visible;
            }
        }

        private void OpenButton_Click(object sender, RoutedEventArgs e)
        {
            (DataContext as NotificationSSEGridViewModel).OpenButton();
        }
    }
}
