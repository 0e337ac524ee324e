/*
 * Shows a modal dialog whose title, description, button captions and optional image are passed in
 * at construction and applied to the controls once the dialog has loaded. Null or empty captions
 * fall back to localized defaults. The result type carries a nullable bool, and pressing Return
 * runs the view model's OK command.
 */
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System.Windows;
using System.Windows.Media.Imaging;

namespace Passwarden.App.Views
{

	/// <summary>
	/// Interaction logic for Passwarden.App.Views.ModalDialog.xaml
	/// </summary>
	public partial class ModalDialog : DialogBaseT<NullableBoolResultObject>
	{
		string title;
		string description;
		string okButton;
		string cancelButton;
		string pathToDialogImage;

		/// <summary>
		/// The arguments are stored in fields so that DialogBaseT_Loaded can apply them after the
		/// named controls exist.
		/// </summary>
		public ModalDialog(string title, string description, string okButton = null, bool showClose = false, string cancelButton = null, string pathToDialogImage = null) : base(showClose) {
			this.title = title;
			this.description = description;
			this.okButton = okButton;
			this.cancelButton = cancelButton;
			this.pathToDialogImage = pathToDialogImage;
			DataContext = new ModalDialogViewModel(this);
			InitializeComponent();
		}

		private void DialogBaseT_Loaded(object sender, RoutedEventArgs e) {
			CancelBtn.Content = string.IsNullOrEmpty(cancelButton)
				? StringExtensions.GetLocalizedString("CANCEL")
				: cancelButton;
			OkBtn.Content = string.IsNullOrEmpty(okButton) 
				? StringExtensions.GetLocalizedString("OK_BUTTON") 
				: okButton;

			Title.Text = title;
			Description.Text = description;
			if (!string.IsNullOrEmpty(pathToDialogImage)) {
				// RelativeOrAbsolute accepts either a full URI or a relative path.
				DialogImage.Source = new BitmapImage(new System.Uri(pathToDialogImage, System.UriKind.RelativeOrAbsolute));
			}
		}

		private async void Grid_KeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
			if (e.Key == System.Windows.Input.Key.Return) {
				(DataContext as ModalDialogViewModel).OkCommand.Execute(null);
				// Marking the key as handled stops Return from reaching other handlers after OK
				// has run.
				e.Handled = true;
			}
		}
	}
}
