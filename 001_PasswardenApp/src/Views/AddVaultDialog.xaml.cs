using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for AddVaultDialog.xaml
    /// </summary>
    public partial class AddVaultDialog : DialogBase
    {
        public AddVaultDialog() : base(false)
        {
            DataContext = new AddVaultDialogViewModel(this);
            InitializeComponent();
        }
    }
}
