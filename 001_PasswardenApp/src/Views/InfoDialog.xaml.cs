using Passwarden.App.Helpers;
using System.Windows;

namespace Passwarden.App.Views
{
    /// <summary>
    /// A message with an OK button; the error dialog of RequestUIService. A logout leaves it open
    /// (DialogBase.OnLogout).
    /// </summary>
    public partial class InfoDialog : DialogBase
    {
        public InfoDialog(string message) : this(message, -1, null)
        {
        }

        /// <summary>
        /// The code is the caller's (RequestUIService hands it on when the dialog has closed).
        /// </summary>
        public InfoDialog(string message, int code, string title)
        {
            InitializeComponent();
            TitleTextBlock.Text = title;
            TitleTextBlock.Visibility = string.IsNullOrEmpty(title) ? Visibility.Collapsed : Visibility.Visible;
            MessageTextBlock.Text = message;
            OkButton.Content = "OK_BUTTON".GetLocalizedString();
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
