/*
 * Code-behind for a grid whose list view lists the record types from
 * RecordTypeHelper.AllInnerTypes while the grid is loaded.
 */
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.Helpers;

namespace Passwarden.App.Views
{
    /// <summary>
    /// ItemsSourceEmptyGrid.xaml 的交互逻辑
    /// </summary>
    public partial class ItemsSourceEmptyGrid : Grid
    {
        public ItemsSourceEmptyGrid()
        {
            InitializeComponent();
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Refilled on every load, so the list is restored after an earlier unload cleared it.
            ItemsSourceEmptyAddListView.ItemsSource = RecordTypeHelper.AllInnerTypes;
        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            // Clearing ItemsSource drops the list's hold on the static collection while off
            // screen.
            ItemsSourceEmptyAddListView.ItemsSource = null;
        }
    }
}
