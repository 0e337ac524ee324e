using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.AppServices;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Base of the pages that show one InternalCollectionContainer in an InternalNavigationView
    /// (all vaults, trash, a category): the collection is retrieved once per load, never while the
    /// app is locked, and cleared when the page is hidden.
    /// </summary>
    public class CollectionPage : UserControl
    {
        private static readonly OSActionInterceptor oSActionInterceptor = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<OSActionInterceptor>();

        private bool isLoaded;

        protected void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded && !oSActionInterceptor.Locked)
            {
                isLoaded = true;
                (DataContext as InternalCollectionContainer)?.RetrieveCollection();
            }
        }

        protected void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                isLoaded = false;
                (DataContext as InternalCollectionContainer)?.ClearCollection();
            }
        }

        protected async Task<bool> InternalNavigationView_BeforeSelectionChanged(InternalNavigationItem newSelected)
        {
            return await (DataContext as InternalCollectionContainer).BeforeSelectedChanged();
        }
    }
}
