using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.AppServices;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interaction logic for TrashPage.xaml: the records in the trash (TrashViewModel).
    /// </summary>
    public partial class TrashPage : UserControl
    {
        private static readonly OSActionInterceptor oSActionInterceptor = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<OSActionInterceptor>();

        private bool isLoaded;

        public TrashPage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            if (!isLoaded && !oSActionInterceptor.Locked)
            {
                isLoaded = true;
                (DataContext as InternalCollectionContainer)?.RetrieveCollection();
            }
        }

        private void Page_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded)
            {
                isLoaded = false;
                (DataContext as InternalCollectionContainer)?.ClearCollection();
            }
        }

        private async Task<bool> InternalNavigationView_BeforeSelectionChanged(InternalNavigationItem newSelected)
        {
            return await (DataContext as InternalCollectionContainer).BeforeSelectedChanged();
        }
    }
}
