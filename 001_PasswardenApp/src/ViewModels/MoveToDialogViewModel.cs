/*
 * Lets the user choose a target vault for moving a record. The constructor builds the candidate
 * list from the vaults service and preselects its first entry. SaveCommand hands the choice back
 * through the dialog's ResultObject before closing, and CancelCommand stores null there before
 * closing.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.AppServices;

namespace Passwarden.App.ViewModels
{
    public class MoveToDialogViewModel : ViewModelBase
    {
        private DialogBaseT<Vault> dialog;
        private InternalNavigationRecordItem recordItem;

        private ObservableCollection<Vault> itemsSource;
        public ObservableCollection<Vault> ItemsSource
        { 
            get => itemsSource; 
            set => Set(ref itemsSource, value);
        }

        private Vault selectedItem;
        public Vault SelectedItem
        { 
            get => selectedItem;
            set => Set(ref selectedItem, value);
        }

        public MoveToDialogViewModel(DialogBaseT<Vault> dialog, InternalNavigationRecordItem recordItem)
        {
            this.dialog = dialog;
            this.recordItem = recordItem;

            var allVaults = SimpleIoc.Default.GetInstance<IVaultsService>().Vaults;
            // Excludes vaults the user can only view, the entry flagged IsAllVault, and the
            // record's current vault (compared by reference). It also excludes vaults whose
            // RpcVault.Removed flag is non-zero.
            ItemsSource = new ObservableCollection<Vault>(allVaults.Where(cur =>
                cur.AccessType != AccessType.VIEWER &&
                cur.IsAllVault == false &&
                cur != recordItem.Vault && 
                cur.RpcVault.Removed == 0));

            // When there are no candidates SelectedItem is null, so Save returns null just as
            // Cancel does.
            SelectedItem = ItemsSource.Any() ? ItemsSource[0] : null;
        }

        public RelayCommand SaveCommand 
        { 
            get => new RelayCommand(
                () => 
                {
                    // Any exception from storing the result or closing is caught and ignored, so
                    // the command never surfaces an error.
                    try
                    {
                        dialog.ResultObject = SelectedItem;
                        dialog.Close();
                    }
                    catch(Exception)
                    {

                    }
                }, false);
        }

        public RelayCommand CancelCommand
        {
            get => new RelayCommand(
                () => 
                {
                    dialog.ResultObject = null;
                    dialog.Close();
                }, false);
        }
    }
}
