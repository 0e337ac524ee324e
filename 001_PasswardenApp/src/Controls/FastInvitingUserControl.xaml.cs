using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Passwarden.App.Models;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// Input of the addresses to invite: each address typed and confirmed (Enter, or leaving the
    /// box) becomes an InviteItem of ItemsSource.
    /// </summary>
    public partial class FastInvitingUserControl : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(ObservableCollection<InviteItem>), typeof(FastInvitingUserControl), new PropertyMetadata(null));

        public ObservableCollection<InviteItem> ItemsSource
        {
            get { return (ObservableCollection<InviteItem>)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public FastInvitingUserControl()
        {
            ItemsSource = new ObservableCollection<InviteItem>();
            InitializeComponent();
        }

        private void AddTypedAddress()
        {
            var email = EmailRawInput.Text.Trim();
            if (email.Length > 0)
            {
                ItemsSource.Add(new InviteItem { Email = email });
            }
            EmailRawInput.Clear();
        }

        private void EmailRawInput_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AddTypedAddress();
                e.Handled = true;
            }
        }

        private void EmailRawInput_LostFocus(object sender, RoutedEventArgs e)
        {
            AddTypedAddress();
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            ItemsSource.Remove((InviteItem)((FrameworkElement)sender).DataContext);
        }
    }
}
