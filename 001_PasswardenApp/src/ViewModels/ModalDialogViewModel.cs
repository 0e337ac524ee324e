/*
 * Turns the three ways of leaving a modal dialog into a three-state result: OK stores true, Cancel
 * stores false and the window's close button stores null, each set on the dialog's ResultObject
 * before the dialog is closed so callers can read it afterwards.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.Helpers;
using System;
using System.Security.Cryptography;

namespace Passwarden.App.ViewModels
{
    public class ModalDialogViewModel : ViewModelBase
    {
        private DialogBaseT<NullableBoolResultObject> dialog;

        public ModalDialogViewModel(DialogBaseT<NullableBoolResultObject> dialog)
        {
            this.dialog = dialog;

            this.dialog.CloseButtonClicked += Dialog_CloseButtonClicked;
        }

        public RelayCommand OkCommand => new RelayCommand(() =>
        {
            // Unlike Cancel and the close button, this path catches and ignores any exception from
            // storing the result or closing the dialog.
            try
            {
                dialog.ResultObject = new NullableBoolResultObject
                {
                    Result = true
                };
                dialog.Close();
            }
            catch (Exception)
            {
            }
        });

        public RelayCommand CancelCommand => new RelayCommand(() =>
        {
            dialog.ResultObject = new NullableBoolResultObject
            {
                Result = false
            };
            dialog.Close();
        });

        private void Dialog_CloseButtonClicked()
        {
            dialog.ResultObject = new NullableBoolResultObject
            {
                Result = null
            };
            dialog.Close();
        }
    }
}
