/*
 * Navigation entry for one vault. It tracks the vault's ID, a page object used as its tag, its
 * edit state and its edit command.
 */
using GalaSoft.MvvmLight;
using Passwarden.App.Views;
using CommonServiceLocator;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.ViewModels;
using GalaSoft.MvvmLight.Command;
using Passwarden.App.Helpers;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Views;
using System.Windows.Input;

namespace Passwarden.App.Models
{
    public class ExternalNavigationVaultItem : ExternalNavigationItem
    {
        Vault vault;
        /// <summary>
        /// Plain assignment without change notification. A non-null vault also records its ID,
        /// using "all_vault" for the all-vaults entry. A null vault leaves the recorded ID
        /// untouched, so the ID is still there after Clear.
        /// </summary>
        public Vault Vault
        {
            get => vault;
            set
            {
                vault = value;

                if(vault != null)
                    VaultUUIDBeforeReleased = vault.IsAllVault ? "all_vault" : vault.VaultUUID;
            }
        }

        object tag;
        public object Tag
        {
            // When no tag is set, falls back to the vault's VaultPage and caches it. A later Vault
            // change does not replace a cached page until Tag is reset to null.
            get
            {
                if (tag == null)
                {
                    tag = this.Vault?.VaultPage;
                }

                return tag;
            }
            set => Set(ref tag, value);
        }

        public string VaultUUIDBeforeReleased { get; private set; }

        private bool isEditable = false;
        public bool IsEditable
        {
            get => isEditable;
            set => Set(ref isEditable, value);
        }

        private ICommand editCommand;
        public ICommand EditCommand
        {
            get => editCommand;
            set => Set(ref editCommand, value);
        }

        public void Clear()
        {
            Tag = null;
            this.Vault = null;
        }
    }
}
