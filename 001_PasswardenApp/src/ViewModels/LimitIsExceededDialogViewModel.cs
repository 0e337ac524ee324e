/*
 * Backs a limit-reached dialog: upgrade sets the dialog's result to true, cancel sets it to false,
 * and each then closes the dialog.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.Helpers;

namespace Passwarden.App.ViewModels
{
    public class LimitIsExceededDialogViewModel : ViewModelBase
    {
        #region Fields

        /// <summary>
        /// Set once in the constructor; both commands write its result and close it.
        /// </summary>
        DialogBaseT<bool> dialog;

        #endregion

        public LimitIsExceededDialogViewModel(DialogBaseT<bool> dialog)
        {
            this.dialog = dialog;
        }

        #region Commands

        public RelayCommand UpgradeCommand
        {
            get => new RelayCommand(() =>
            {
                // Any exception from setting the result or closing is swallowed here, unlike in
                // CancelCommand.
                try
                {
                    dialog.ResultObject = true;
                    dialog.Close();
                }
                catch (System.Exception)
                {
                }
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
        #endregion
    }
}
