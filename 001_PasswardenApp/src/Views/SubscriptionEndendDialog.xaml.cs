using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for SubscriptionEndendDialog.xaml: true when the user chose to upgrade.
    /// </summary>
    public partial class SubscriptionEndendDialog : DialogBaseT<bool>
    {
        public SubscriptionEndendDialog() : base(false)
        {
            DataContext = new SubscriptionEndendDialogViewModel(this);
            InitializeComponent();
        }
    }
}
