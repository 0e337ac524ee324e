/*
 * Navigation entry that lists vault items, tracks the selected one and offers a command that opens
 * the add-vault dialog.
 */
using System;
using System.Threading.Tasks;
using GalaSoft.MvvmLight;
using Passwarden.App.Views;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.ViewModels;
using System.Collections.ObjectModel;
using Passwarden.App.Helpers;
using GalaSoft.MvvmLight.Command;

namespace Passwarden.App.Models
{
    public class ExternalNavigationVaultsListItem : ExternalNavigationItem
    {
        private ObservableCollection<ExternalNavigationVaultItem> vaults;
        public ObservableCollection<ExternalNavigationVaultItem> Vaults
        {
            get => vaults;
            set => Set(ref vaults, value);
        }

        private ExternalNavigationVaultItem selectedVault;
        public ExternalNavigationVaultItem SelectedVault
        {
            get => selectedVault;
            set
            {
                // Compares with the previous selection before Set overwrites it, using the item's
                // Equals. With no previous selection the change always counts as new, so assigning
                // null when nothing was selected still raises SelectedVaultChanged.
                var isSameVault = false;

                if (this.selectedVault != null)
                {
                    isSameVault = this.selectedVault.Equals(value);
                }

                Set(ref this.selectedVault, value);

                if (!isSameVault)
                {
                    this.SelectedVaultChanged?.Invoke();
                }
            }
        }

        public event Action SelectedVaultChanged;

        /// <summary>
        /// Each read builds a new RelayCommand that awaits ShowAddVaultDialog.
        /// </summary>
        public RelayCommand AddVaultCommand
        {
            get
            {
                return new RelayCommand(async () => await ShowAddVaultDialog());
            }
        }

        /// <summary>
        /// Creates a fresh AddVaultDialog on each call and completes when its ShowAsync task
        /// completes.
        /// </summary>
        public async System.Threading.Tasks.Task ShowAddVaultDialog()
        {
            var dialog = new AddVaultDialog();

            await dialog.ShowAsync();
        }
    }
}
