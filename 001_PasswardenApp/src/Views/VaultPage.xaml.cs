/*
 * Code-behind for a WPF vault view that forwards load, unload, navigation and key events to the
 * VaultViewModel in DataContext. The interceptor is resolved once from the IoC container by the
 * static constructor and shared by every instance. The isLoaded flag pairs each collection
 * retrieval with one clear on unload.
 */
using Passwarden.App.AppServices;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for VaultPage.xaml
    /// </summary>
    public partial class VaultPage : UserControl
    {
        private static OSActionInterceptor oSActionInterceptor;

        static VaultPage()
        {
            oSActionInterceptor = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<OSActionInterceptor>();
        }

        public VaultPage()
        {
            InitializeComponent();
        }

        private bool isLoaded = false;

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                isLoaded = false;
                (this.DataContext as VaultViewModel)?.ClearCollection();
            }
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded can fire more than once, so the flag blocks a second retrieval. While the
            // interceptor is Locked, isLoaded stays false, so a later Loaded can still load the
            // collection.
            if (!isLoaded && !oSActionInterceptor.Locked)
            {
                isLoaded = true;
                (this.DataContext as VaultViewModel)?.RetrieveCollection();
            }
        }

        private async Task<bool> InternalNavigationView_BeforeSelectionChanged(InternalNavigationItem newSelected)
        {
            // Passes the view model's result through unchanged.
            if (await (this.DataContext as VaultViewModel)?.BeforeSelectedChanged())
            {
                return true;
            };
            return false;
        }

        private void UserControl_KeyDown(object sender, KeyEventArgs e)
        {
            // Home runs the add-new command with no parameter. Setting Handled stops the key from
            // routing further.
            if (e.Key == Key.Home)
            {
                (this.DataContext as VaultViewModel).AddNewCommand.Execute(null);
                e.Handled = true;
            }
        }
    }
}
