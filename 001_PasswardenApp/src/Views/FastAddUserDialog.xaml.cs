using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for FastAddUserDialog.xaml: the view model reads the addresses of the
    /// inviting control.
    /// </summary>
    public partial class FastAddUserDialog : DialogBase
    {
        public FastAddUserDialog() : base(false)
        {
            InitializeComponent();
            DataContext = new FastAddUserViewModel(this) { InvitingUserControl = InvitingUserControl };
        }
    }
}
