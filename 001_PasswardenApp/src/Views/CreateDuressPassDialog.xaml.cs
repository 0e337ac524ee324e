using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for CreateDuressPassDialog.xaml: the view model moves the stepper on and
    /// reads the password boxes of its first step.
    /// </summary>
    public partial class CreateDuressPassDialog : DialogBase
    {
        public CreateDuressPassDialog() : base(false)
        {
            InitializeComponent();
            var viewModel = new CreateDuressPassDialogViewModel(this, Stepper);
            viewModel.InitializePasswordBoxes(NewPasswordBox, NewPasswordBoxConfirm);
            DataContext = viewModel;
        }
    }
}
