/*
 * Handles two clickable text blocks in the account settings grid. One sends
 * AppMessages.NavigateOnPurchases through the messenger taken from SimpleIoc.Default. The other
 * copies the user's email from the registered SettingsViewModel to the clipboard.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using WinForm = System.Windows.Forms;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interakční logika pro SettingsAccountGrid.xaml
    /// </summary>
    public partial class SettingsAccountGrid : Grid
    {
        IMessenger messenger;

        public SettingsAccountGrid()
        {
            this.InitializeComponent();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
        }

        /// <summary>
        /// Connect wires this to a TextBlock's PreviewMouseDown, not a StackPanel, so any mouse
        /// button on that text block starts it.
        /// </summary>
        private void StackPanel_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            this.messenger.SendEx(AppMessages.NavigateOnPurchases);
        }

        private void TextBlock_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // When Win7Hepler.GetOS() returns true the WinForms clipboard is used, otherwise
                // the WPF one. Any exception from either path is caught and ignored, so a failed
                // copy shows nothing.
                if (Win7Hepler.GetOS())
                {
                    WinForm.Clipboard.SetData(System.Windows.DataFormats.Text, SimpleIoc.Default.GetInstance<SettingsViewModel>().UserEmail);
                }
                else
                {
                    Clipboard.SetText(SimpleIoc.Default.GetInstance<SettingsViewModel>().UserEmail, TextDataFormat.Text);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
