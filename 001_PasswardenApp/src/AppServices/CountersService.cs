/*
 * Keeps references to the counter items of a hamburger menu and fills their counts from vault
 * data. InitializeService sorts the menu items by Tag into a trash counter, a notifications
 * counter, category counters and the vault list item, and listens for selected vault changes.
 * Category counts are recomputed on those changes and on two messenger messages, while trash and
 * notification counts are only set when callers pass them in. After UnInitialize the references
 * are null, so later updates do nothing.
 */
using GalaSoft.MvvmLight.Messaging;
using MahApps.Metro.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Passwarden.App.AppServices
{
    public class CountersService : ICountersService
    {
        private IVaultsService vaultsService;
        private List<ExternalNavigationCategoryItem> categoryItemCounters;
        private ExternalNavigationCounterItem trashCounter;
        private ExternalNavigationNotificationItem notificationsCounter;
        private ExternalNavigationVaultsListItem vaultsItem;

        public CountersService(IVaultsService vaultsService, IMessenger messenger)
        {
            this.vaultsService = vaultsService;

            // These subscriptions stay after UnInitialize; UpdateCategoryCounters then returns at
            // its null check.
            messenger.Subscribe(AppMessages.UpdateCategoryCounters, this, () => UpdateCategoryCounters(), true);
            messenger.Subscribe(AppMessages.RefreshVaultsCounters, this, () => UpdateCategoryCounters(), true);
        }

        /// <summary>
        /// Takes the menu's collections: the category entries and the vault list are in its items,
        /// trash and notifications in its options.
        /// </summary>
        public void InitializeService(params HamburgerMenuItemCollection[] externalNavigationItems)
        {
            categoryItemCounters = new List<ExternalNavigationCategoryItem>();

            foreach (var cur in externalNavigationItems.SelectMany(items => items))
            {
                if (cur is ExternalNavigationCounterItem item)
                {
                    // Items are told apart by the view model type name stored in Tag; any other
                    // counter item, including one with a null Tag, is treated as a category entry.
                    if (item.Tag != null && item.Tag.ToString() == "Passwarden.App.ViewModels.TrashViewModel")
                    {
                        trashCounter = item;
                    }
                    else if (item.Tag != null && item.Tag.ToString() == "Passwarden.App.ViewModels.NotificationsViewModel")
                    {
                        // The as cast gives null if the item is not a notification item, and
                        // UpdateNotificationCounter then ignores its calls.
                        notificationsCounter = item as ExternalNavigationNotificationItem;
                    }
                    else
                    {
                        categoryItemCounters.Add(item as ExternalNavigationCategoryItem);
                    }
                }
                else if (cur is ExternalNavigationVaultsListItem)
                {
                    // If several vault list items are passed, only the last one stays referenced,
                    // though each gets the handler.
                    vaultsItem = cur as ExternalNavigationVaultsListItem;
                    vaultsItem.SelectedVaultChanged += VaultsItem_SelectedVaultChanged;
                }
            }
        }

        public void UnInitialize()
        {
            if (vaultsItem != null)
            {
                // Removing the handler stops the menu item's event from calling back into this
                // service.
                vaultsItem.SelectedVaultChanged -= VaultsItem_SelectedVaultChanged;
                vaultsItem = null;
            }

            trashCounter = null;
            notificationsCounter = null;
            categoryItemCounters?.Clear();
            categoryItemCounters = null;
        }

        private void VaultsItem_SelectedVaultChanged()
        {
            UpdateCategoryCounters();
        }

        public void UpdateCategoryCounters()
        {
            try
            {
                // Nothing is updated before InitializeService, after UnInitialize, or while no
                // vault is current or selected.
                if (vaultsService.CurrentVault == null || vaultsItem == null || vaultsItem.SelectedVault == null || categoryItemCounters == null || vaultsItem.SelectedVault.Vault == null)
                    return;

                foreach (var counter in categoryItemCounters)
                {
                    // For the combined vault, counts are summed over vaults whose RpcVault.Removed
                    // is 0: vaults with 3 and 5 items of a category plus a removed one with 4 give
                    // 8. Otherwise the count comes from CurrentVault, not from the selected menu
                    // entry.
                    if (vaultsItem.SelectedVault.Vault.IsAllVault)
                        counter.ItemsCount = vaultsService.Vaults.Where(cur => cur.RpcVault.Removed == 0).Sum(cur => cur.GetCounter(counter.CategoryType));
                    else
                        counter.ItemsCount = vaultsService.CurrentVault.GetCounter(counter.CategoryType);
                }
            }
            catch (Exception) { }
        }

        public void UpdateNotificationCounter(int count)
        {
            if (notificationsCounter != null)
            {
                notificationsCounter.ItemsCount = count;
            }
        }

        /// <summary>
        /// Does nothing if no item tagged with the trash view model was found during
        /// initialization.
        /// </summary>
        public void UpdateTrashCounter(int count)
        {
            if (trashCounter != null)
            {
                trashCounter.ItemsCount = count;
            }
        }
    }
}
