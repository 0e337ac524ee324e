/*
 * Edits the item collection of whichever list page is currently hosted in the main window, so a
 * record change shows up without reloading the page. GetParentItemsSourceIfExist picks the page
 * and returns its DataContext as an InternalCollectionContainer, and the add, remove and selection
 * helpers work through that container. UpdateParentVaultItemsSourceIfRecordVaultChanged instead
 * reads the vault and category view models directly and uses vault UUIDs to decide whether the
 * record belongs in the shown list. Every lookup starts from Application.Current.MainWindow, so
 * these methods must run on the UI thread.
 */
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.ViewModels;
using Passwarden.App.Views;
using System.Windows;

namespace Passwarden.App.Helpers
{
    public static class ItemsSourceHelper
    {
        /// <summary>
        /// Resolved once, when the class is first used, so IVaultsService must be registered in
        /// SimpleIoc before then.
        /// </summary>
        private static IVaultsService vaultsService = SimpleIoc.Default.GetInstance<IVaultsService>();

        public static void RemoveItemFromParentItemsSource(Models.InternalNavigationRecordItem internalNavigationRecordItem)
        {
            try
            {
                var itemsSource = GetParentItemsSourceIfExist();
                // If no page is found the container is null and nothing is removed. Exceptions
                // from the removal are caught and dropped.
                itemsSource?.ItemsSource.Remove(internalNavigationRecordItem);
            }
            catch (System.Exception ex)
            {
            }
        }

        public static void AddItemToParentItemsSource(Models.InternalNavigationRecordItem internalNavigationRecordItem)
        {
            try
            {
                var itemsSource = GetParentItemsSourceIfExist()?.ItemsSource;
                // Duplicates are detected by UUID, not by reference, so a second object for the
                // same record is not added. With no page found itemsSource is null: the loop
                // throws, the catch runs, and nothing changes.
                foreach (var itemInList in itemsSource)
                {
                    if (itemInList.UUID == internalNavigationRecordItem.UUID)
                    {
                        return;
                    }
                }
                itemsSource.Add(internalNavigationRecordItem);
            }
            catch (System.Exception ex)
            {
            }
        }

        /// <summary>
        /// Returns true only when the record was removed from the shown list because its vault
        /// differs from that list's vault; an add, or no change, returns false. The vault page
        /// compares against its own Vault, and the category page compares against
        /// vaultsService.CurrentVault. Contains uses the collection's equality, not the UUID match
        /// used by AddItemToParentItemsSource. Nothing in this method is caught.
        /// </summary>
        public static bool UpdateParentVaultItemsSourceIfRecordVaultChanged(Models.InternalNavigationRecordItem internalNavigationRecordItem)
        {
            var gridControl = VisualHelpers.FindVisualChild<VaultPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                var viewmodel = gridControl.DataContext as VaultViewModel;
                if (viewmodel.Vault.VaultUUID == internalNavigationRecordItem.Vault.VaultUUID && !viewmodel.ItemsSource.Contains(internalNavigationRecordItem))
                {
                    viewmodel.ItemsSource.Add(internalNavigationRecordItem);
                    return false;
                }
                if (viewmodel.Vault.VaultUUID != internalNavigationRecordItem.Vault.VaultUUID && viewmodel.ItemsSource.Contains(internalNavigationRecordItem))
                {
                    viewmodel.ItemsSource.Remove(internalNavigationRecordItem);
                    return true;
                }
            }
            // Reached when no vault page is found or the vault page needed no change. Example: a
            // record moved from vault A to vault B while the category page shows current vault A
            // is removed, and the method returns true.
            gridControl = VisualHelpers.FindVisualChild<SimpleCategoryPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                var viewmodel = gridControl.DataContext as SimpleCategoryViewModel;
                if (vaultsService.CurrentVault.VaultUUID == internalNavigationRecordItem.Vault.VaultUUID && !viewmodel.ItemsSource.Contains(internalNavigationRecordItem))
                {
                    viewmodel.ItemsSource.Add(internalNavigationRecordItem);
                    return false;
                }
                if (vaultsService.CurrentVault.VaultUUID != internalNavigationRecordItem.Vault.VaultUUID && viewmodel.ItemsSource.Contains(internalNavigationRecordItem))
                {
                    viewmodel.ItemsSource.Remove(internalNavigationRecordItem);
                    return true;
                }
            }
            return false;
        }

        public static bool IsTrasGridSelected()
        {
            // True whenever VisualHelpers.FindVisualChild finds a TrashPage from the main window,
            // whichever page the other helpers would pick.
            return VisualHelpers.FindVisualChild<TrashPage>(Application.Current.MainWindow) != null;
        }

        public static bool UpdatedInternalNavigationItemIsSelected(Models.InternalNavigationRecordItem internalNavigationRecordItem)
        {
            var o = GetParentItemsSourceIfExist()?.SelectedItem;
            // The cast to object forces a reference comparison. With no page found, o is null and
            // the result is false for any non-null item.
            return (object)o == internalNavigationRecordItem;
        }

        /// <summary>
        /// Pages are checked in a fixed order and the first match wins, so a category page takes
        /// precedence over a vault page, and so on down to SelectedProblemsPage. Returns null when
        /// none is found or when the page's DataContext is not an InternalCollectionContainer.
        /// </summary>
        public static InternalCollectionContainer GetParentItemsSourceIfExist()
        {
            var gridControl = VisualHelpers.FindVisualChild<SimpleCategoryPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                return gridControl.DataContext as InternalCollectionContainer;
            }
            gridControl = VisualHelpers.FindVisualChild<VaultPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                return gridControl.DataContext as InternalCollectionContainer;
            }
            gridControl = VisualHelpers.FindVisualChild<AllVaultsPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                return gridControl.DataContext as InternalCollectionContainer;
            }
            gridControl = VisualHelpers.FindVisualChild<TrashPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                return gridControl.DataContext as InternalCollectionContainer;
            }
            gridControl = VisualHelpers.FindVisualChild<SelectedProblemsPage>(Application.Current.MainWindow) as System.Windows.Controls.UserControl;
            if (gridControl != null)
            {
                return gridControl.DataContext as InternalCollectionContainer;
            }
            return null;
        }
    }
}
