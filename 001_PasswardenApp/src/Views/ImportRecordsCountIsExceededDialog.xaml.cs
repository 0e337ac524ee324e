using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for ImportRecordsCountIsExceededDialog.xaml: true when the user chose to
    /// upgrade.
    /// </summary>
    public partial class ImportRecordsCountIsExceededDialog : DialogBaseT<bool>
    {
        public ImportRecordsCountIsExceededDialog(bool isPaidUser, string descriptionLimit) : base(false)
        {
            DataContext = new ImportRecordsCountIsExceededDialogViewModel(this, isPaidUser, descriptionLimit);
            InitializeComponent();
        }
    }
}
