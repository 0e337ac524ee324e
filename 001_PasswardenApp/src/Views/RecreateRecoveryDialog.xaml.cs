/*
 * Shows a dialog without a close button that asks for the master password, and on load hands the
 * password box and the attempt count to its view model. While the dialog is open it listens to the
 * shared error-dialog event, and when an error dialog closes with code 3 it clears and refocuses
 * the box. Both that subscription and the close-animation hook are removed once the closing
 * animation ends, so the static service stops referencing the dialog.
 */
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Passwarden.App.Views
{
	/// <summary>
	/// Interaction logic for Passwarden.App.Views.RecreateRecoveryDialog.xaml
	/// </summary>
	public partial class RecreateRecoveryDialog : DialogBaseT<int>
	{
		static IRequestUIService requestUIService;
		int tryEnterMasterPassForShowRecoveryCount;

		static RecreateRecoveryDialog() {
			requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
		}

		public RecreateRecoveryDialog(int tryEnterMasterPassForShowRecoveryCount) : base(showClose : false) {
			InitializeComponent();
			requestUIService.ErrorDialogClosed += RecreateRecoveryDialog_ErrorDialogClosed;
			AfterClosedAnimation += RecreateRecoveryDialog_AfterClosedAnimation;
			this.tryEnterMasterPassForShowRecoveryCount = tryEnterMasterPassForShowRecoveryCount;
		}

		private void RecreateRecoveryDialog_AfterClosedAnimation() {
			requestUIService.ErrorDialogClosed -= RecreateRecoveryDialog_ErrorDialogClosed;
			AfterClosedAnimation -= RecreateRecoveryDialog_AfterClosedAnimation;
		}

		private void DialogBase_Loaded(object sender, RoutedEventArgs e) {
			DataContext = new RecreateRecoveryDialogViewModel(this, MasterPassPasswordBox, tryEnterMasterPassForShowRecoveryCount);
			MasterPassPasswordBox.Focus();
		}

		private async void Grid_KeyUp(object sender, KeyEventArgs e) {
			// Return submits only when the password box has focus and the create button is
			// enabled, which are the same conditions a click on that button allows.
			if(MasterPassPasswordBox.IsFocused && e.Key == Key.Return && CreateRecoveryButton.IsEnabled) {
				await (DataContext as RecreateRecoveryDialogViewModel).InternalRecreateRecoveryCommand();
			}
		}

		private async void RecreateRecoveryDialog_ErrorDialogClosed(string message, int code = -1) {
			await Task.Delay(100);
			// Any code other than 3 leaves the entered password in place.
			if (code == 3) {
				MasterPassPasswordBox.Clear();
				MasterPassPasswordBox.Focus();
			}
		}
	}
}
