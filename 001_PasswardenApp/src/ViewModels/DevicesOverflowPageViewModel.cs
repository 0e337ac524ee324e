using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;

namespace Passwarden.App.ViewModels
{
    /// <summary>
    /// The page a free account is held on while it is signed in on more devices than its plan allows
    /// (DialogsManager.StartDevicesOverflowDialog). It lists the plans and the device actions of
    /// PurchasesViewModel (ReloadDevices, StartDeviceManagmentUrl), whose device part it shows.
    /// </summary>
    public class DevicesOverflowPageViewModel : ViewModelBase
    {
        private readonly PurchasesViewModel purchasesViewModel;

        public DevicesOverflowPageViewModel(PurchasesViewModel purchasesViewModel)
        {
            this.purchasesViewModel = purchasesViewModel;
        }

        /// <summary>
        /// Called on each Loaded of the page: shows the device part and loads the plans once.
        /// </summary>
        public async Task Initialized()
        {
            purchasesViewModel.DevicesPageVisibility = Visibility.Visible;
            if (purchasesViewModel.PurchaseLoaderStatus == PurchaseLoaderStatus.NotLoaded)
            {
                await purchasesViewModel.GetPurchases();
            }
        }
    }
}
