/*
 * Code-behind for a devices overflow view. It forwards button clicks to view models taken from the
 * clicked element's data context or from the shared SimpleIoc container, and awaits the page view
 * model's initialization when the control loads.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for DevicesOverflowPage.xaml
    /// </summary>
    public partial class DevicesOverflowPage : UserControl
    {
        public DevicesOverflowPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is read from the clicked element's DataContext as a PurchasesViewModel,
        /// not from the page's own DataContext, which the load handler treats as
        /// DevicesOverflowPageViewModel.
        /// </summary>
        private void ManageDevicesButton_Click(object sender, RoutedEventArgs e)
        {
            ((sender as FrameworkElement).DataContext as PurchasesViewModel).StartDeviceManagmentUrl();
        }

        /// <summary>
        /// Leaving the page frees the dialog lock it holds, as going to the purchases page does.
        /// </summary>
        private void LogoutButton_Click(object sender, RoutedEventArgs e)
        {
            // Both services come from the SimpleIoc default container, so this changes the
            // app-wide dialog state and shell.
            SimpleIoc.Default.GetInstance<DialogsManager>().CurrentOpenedDialog = DialogType.None;
            SimpleIoc.Default.GetInstance<ShellViewModel>().LogoutCommand.Execute(null);
        }

        private void PurchasesItemsList_PreviewMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs e)
        {
        }
        /// <summary>
        /// WPF can raise Loaded again whenever the control is re-added to the visual tree, so
        /// Initialized may be awaited more than once.
        /// </summary>
        private async void UserControl_Loaded(object sender, RoutedEventArgs e)
        {            await (DataContext as DevicesOverflowPageViewModel).Initialized();
        }
    }
}
