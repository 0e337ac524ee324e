using MahApps.Metro.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Passwarden.App.Views
{
    /// <summary>
    /// The side menu and the inner frame. A lock or logout empties the menu's lists and releases
    /// the menu (ExternalNavigationViewModel.OnDeactivationTimer); the page keeps its entries and
    /// hands them over again when it is shown next.
    /// </summary>
    public partial class ExternalNavigationPage : UserControl
    {
        private readonly HamburgerMenuItemBase[] items;
        private readonly HamburgerMenuItemBase[] options;

        public ExternalNavigationPage()
        {
            InitializeComponent();
            items = ((HamburgerMenuItemCollection)HamburgerMenu.ItemsSource).ToArray();
            options = ((HamburgerMenuItemCollection)HamburgerMenu.OptionsItemsSource).ToArray();
            foreach (var item in items.Concat(options).OfType<ExternalNavigationItem>())
            {
                item.Title = item.Title.GetLocalizedString();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            var viewModel = (ExternalNavigationViewModel)DataContext;
            if (viewModel.hamburgerMenu != null)
            {
                return;
            }

            Refill((HamburgerMenuItemCollection)HamburgerMenu.ItemsSource, items);
            Refill((HamburgerMenuItemCollection)HamburgerMenu.OptionsItemsSource, options);
            viewModel.Initialize(HamburgerMenu, ExternalNavigationContentControl);
        }

        /// <summary>
        /// An entry pressed while a record is being edited asks first (BeforeSelectionChanged); the
        /// press reaches the menu only when that answers yes at once.
        /// </summary>
        private async void HamburgerMenu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (!((e.OriginalSource as FrameworkElement)?.DataContext is ExternalNavigationItem item))
            {
                return;
            }
            var allowed = ((ExternalNavigationViewModel)DataContext).BeforeSelectionChanged(item);
            e.Handled = !allowed.IsCompleted || !allowed.Result;
            await allowed;
        }

        private static void Refill(HamburgerMenuItemCollection collection, HamburgerMenuItemBase[] entries)
        {
            if (collection.Count == 0)
            {
                foreach (var entry in entries)
                {
                    collection.Add(entry);
                }
            }
        }
    }
}
