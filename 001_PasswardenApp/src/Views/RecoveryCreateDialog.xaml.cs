using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System.Windows;
using System.Windows.Documents;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Shows the recovery key after a master password is made or changed; without a key it shows
    /// the crypto service's current one.
    /// </summary>
    public partial class RecoveryCreateDialog : DialogBase
    {
        public RecoveryCreateDialog() : this(null)
        {
        }

        public RecoveryCreateDialog(string recoveryKey)
        {
            InitializeComponent();
            DataContext = new RecoveryCreateDialogViewModel(this, recoveryKey);
            TitleTextBlock.Text = "RECOVERY_KEY_TITLE".GetLocalizedString();
            SignInLink.Inlines.Add(new Run("SIGN_IN_ADDRESS".GetLocalizedString()));
            CopyButton.Content = "COPY".GetLocalizedString();
            SaveButton.Content = "SAVE".GetLocalizedString();
            SaveQrButton.Content = "SAVE_QR_CODE".GetLocalizedString();
            OkButton.Content = "OK_BUTTON".GetLocalizedString();
        }

        private void SaveQrButton_Click(object sender, RoutedEventArgs e)
        {
            ((RecoveryCreateDialogViewModel)DataContext).SaveQRCOde(QrImage);
        }

        private void SignInLink_Click(object sender, RoutedEventArgs e)
        {
            ((RecoveryCreateDialogViewModel)DataContext).RedirectToMainApp();
        }
    }
}
