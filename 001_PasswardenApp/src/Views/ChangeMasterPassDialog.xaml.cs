using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for ChangeMasterPassDialog.xaml: the view model works on the three
    /// password boxes.
    /// </summary>
    public partial class ChangeMasterPassDialog : DialogBase
    {
        public ChangeMasterPassDialog() : base(false)
        {
            InitializeComponent();
            DataContext = new ChangeMasterPassDialogViewModel(this, OldPasswordBox, NewPasswordBox, NewPasswordBoxConfirm);
        }
    }
}
