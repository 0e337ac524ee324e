/*
 * Shows a dialog without a close button that starts at the given step. Once the dialog has loaded,
 * the view model receives the dialog, its transition control and that step.
 */
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System.Windows;

namespace Passwarden.App.Views
{
	/// <summary>
	/// Interaction logic for Passwarden.App.Views.OnBoardingDialog.xaml
	/// </summary>
	public partial class OnBoardingDialog : DialogBaseT<Models.OnBoardingDialogResult>
	{
		int curStep;

		public OnBoardingDialog(int curStep) : base(showClose : false) {
			this.curStep = curStep;
			InitializeComponent();
		}

		private void DialogBaseT_Loaded(object sender, RoutedEventArgs e) {
			DataContext = new OnBoardingDialogViewModel(this, TransitionControl, curStep);
		}
	}
}
