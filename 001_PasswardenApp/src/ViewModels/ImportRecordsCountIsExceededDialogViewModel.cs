/*
 * Backs the dialog shown when an import exceeds the account's record limit, exposing whether the
 * user is premium and the localized limit text. Its two commands set the dialog's bool result
 * before closing it. ImportMasterDialogViewModel.ImportBase reads that result after ShowAsync:
 * true becomes LimitPurchase and false becomes LimitCancel.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.Helpers;

namespace Passwarden.App.ViewModels
{
    public class ImportRecordsCountIsExceededDialogViewModel : ViewModelBase
    {
        DialogBaseT<bool> dialog;

        private bool isPremium;

        public bool IsPremium
        {
            get => isPremium;
            set => Set(ref isPremium, value);
        }

        private string descriptionLimit;

        public string DescriptionLimit
        {
            get => descriptionLimit;
            set => Set(ref descriptionLimit, value);
        }

        public ImportRecordsCountIsExceededDialogViewModel(DialogBaseT<bool> dialog, bool isPremium, string descriptionLimit)
        {
            this.dialog = dialog;

            IsPremium = isPremium;
            DescriptionLimit = descriptionLimit;
        }

        public RelayCommand UpgradeCommand
        {
            get => new RelayCommand(() =>
            {
                dialog.ResultObject = true;
                dialog.Close();
            });
        }

        public RelayCommand CancelCommand
        {
            get => new RelayCommand(() =>
            {
                dialog.ResultObject = false;
                dialog.Close();
            });
        }
    }
}
