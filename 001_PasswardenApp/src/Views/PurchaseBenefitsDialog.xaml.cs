/*
 * A dialog without a close button. Its button moves the external navigation selection to a fixed
 * options item, restyles both the old and the new selection, and then closes the dialog through
 * its view model.
 */
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System;
using System.Dynamic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Passwarden.App.Views
{
	/// <summary>
	/// Interaction logic for Passwarden.App.Views.PurchaseBenefitsDialog.xaml
	/// </summary>
	public partial class PurchaseBenefitsDialog : DialogBaseT<bool>
	{
		public PurchaseBenefitsDialog() : base(showClose : false) {
			DataContext = new PurchaseBenefitsDialogViewModel(this);
			InitializeComponent();
		}

		private async void Button_Click(object sender, RoutedEventArgs e) {
			try {
				var externalVM = SimpleIoc.Default.GetInstance<ExternalNavigationViewModel>();

				// The previous selection is reset to the default icon and a white foreground
				// before the new selection gets the light icon and its own colour.
				if (externalVM.SelectedOptionsItem != null) {
					(externalVM.SelectedOptionsItem as ExternalNavigationItem).SideIconKey
						= "SettingsSideIcon";
					(externalVM.SelectedOptionsItem as ExternalNavigationItem).Foreground = Brushes.White;
				}
				// Index 3 picks the fourth entry. Any exception, such as one from a shorter
				// collection or a failed cast, is caught, and because the close command sits
				// inside the try block, the dialog then stays open.
				externalVM.SelectedOptionsItem = (externalVM.OptionsItemsSource as FreezableCollection<MahApps.Metro.Controls.HamburgerMenuItemBase>)[3];
				(externalVM.SelectedOptionsItem as ExternalNavigationItem).SideIconKey
					= "SettingsSideIconLight";
				(externalVM.SelectedOptionsItem as ExternalNavigationItem).Foreground
					= new SolidColorBrush((Color)ColorConverter.ConvertFromString("#404465"));

				(DataContext as PurchaseBenefitsDialogViewModel).CloseCommand.Execute(null);
			}
			catch (Exception ex) { }
		}
	}
}
