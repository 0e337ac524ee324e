/*
 * Handles the view side of entering the master password, with the same wiring as the creation page
 * but a single password box. Navigation to this page runs one-time view model setup and focuses
 * the box. Navigation to one of two named container pages clears the master pages and
 * unsubscribes. Every navigation empties the box. Return submits, and Up and Down move focus. A
 * reveal and hide button pair swaps the PasswordBox for a plain TextBox that mirrors its text.
 */
using System;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Lógica de interacción para MasterPassEnterPage.xaml
    /// </summary>
    public partial class MasterPassEnterPage : UserControl
    {
        private IRequestUIService requestUIService;
        private IShellNavigationService shellNavigationService;
        /// <summary>
        /// Makes sure Initialize runs only once, on the first navigation to this page.
        /// </summary>
        private bool isLoaded = false;

        public MasterPassEnterPage()
        {
            requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
            shellNavigationService = SimpleIoc.Default.GetInstance<IShellNavigationService>();

            requestUIService.ErrorDialogClosed += MasterPassEnterPage_ErrorDialogClosed;
            shellNavigationService.Navigated += ShellNavigated;

            InitializeComponent();
        }

        private async void ShellNavigated(CustomNavigationArgs e)
        {
            // Navigated fires for every page, so the handler acts only when this page is the new
            // content.
            if (e.Content == this)
            {
                if (!isLoaded)
                {
                    (DataContext as MasterPassEnterViewModel).Initialize(PasswordBox);
                    isLoaded = true;
                }

                // Focus is set 50 ms after the navigation rather than at once.
                await Task.Delay(50);
                PasswordBox.Focus();
            }
            else if (e.Content.ToString() == "UAM_WPF.UAMPageContainer" || e.Content.ToString() == "Passwarden.App.Views.ExternalNavigationPage")
            {
                shellNavigationService.ClearMasterPages();
                requestUIService.ErrorDialogClosed -= MasterPassEnterPage_ErrorDialogClosed;
                shellNavigationService.Navigated -= ShellNavigated;
            }

            // This runs on every navigation, so a typed password does not survive leaving the page
            // and coming back.
            PasswordBox.Clear();
        }

        private async void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Submitting requires Return pressed in the box itself while NextButton is enabled, so
            // the keyboard obeys the same condition as the button.
            if (e.Key == Key.Return && e.OriginalSource == PasswordBox && NextButton.IsEnabled)
            {
                await (this.DataContext as MasterPassEnterViewModel).InternalEnterMasterPassCommand();
            }
            else if (e.Key == Key.Up && (e.OriginalSource is Hyperlink || e.OriginalSource != PasswordBox))
            {
                FocusHelper.MoveToPrevUIElement(e);
            }
            else if (e.Key == Key.Down)
            {
                // Down advances focus from every element except the recovery text block. There it
                // is swallowed, so focus stops at that element.
                if (e.OriginalSource != ToRecoveryTextBlock)
                {
                    FocusHelper.MoveToNextUIElement(e);
                }
                else
                {
                    e.Handled = true;
                }
            }
        }

        private async void MasterPassEnterPage_ErrorDialogClosed(string message, int code = -1)
        {
            await Task.Delay(100);

            // Only code 3 empties and refocuses the box; every other code leaves it as it is.
            if (code == 3)
            {
                PasswordBox.Clear();
                PasswordBox.Focus();
            }
        }

        private void RevealPassword_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            revealButton.Visibility = System.Windows.Visibility.Hidden;
            hideButton.Visibility = System.Windows.Visibility.Visible;

            PasswordBox.Visibility = System.Windows.Visibility.Hidden;
            // The TextBox becomes visible before it receives the text. Setting Text raises
            // TextChanged, which writes the same value back into the PasswordBox.
            PasswordUnmask.Visibility = System.Windows.Visibility.Visible;

            PasswordUnmask.Text = PasswordBox.Password;
            PasswordUnmask.Focus();
            // Places the caret at the end without selecting anything. For "abc" the call is
            // Select(3, 0).
            PasswordUnmask.Select(PasswordUnmask.Text.Length, 0);
        }

        private void HidePassword_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            revealButton.Visibility = System.Windows.Visibility.Visible;
            hideButton.Visibility = System.Windows.Visibility.Hidden;

            // No copy back is needed here, because every edit in the TextBox was already pushed
            // into the PasswordBox.
            PasswordBox.Visibility = System.Windows.Visibility.Visible;
            PasswordUnmask.Visibility = System.Windows.Visibility.Hidden;

            PasswordBox.Focus();
            SetSelection(PasswordBox, PasswordBox.Password.Length, 0);
        }

        private void PasswordUnmask_Changed(object sender, System.Windows.RoutedEventArgs e)
        {
            // Every change to the TextBox, including the copy made on reveal, overwrites Password,
            // so the two controls hold the same text while revealed.
            PasswordBox.Password = PasswordUnmask.Text;
        }

        /// <summary>
        /// Sets the selection of the PasswordBox by using it's Select method which is not public.
        /// This method uses reflection to acquire that method and invoke it to change the internal selection of the PasswordBox
        /// </summary>
        /// <param name="passwordBox">The password box whose selection to change.</param>
        /// <param name="start">The start index of the selection.</param>
        /// <param name="length">The length of the selection.</param>
        private void SetSelection(PasswordBox passwordBox, int start, int length)
        {
            // If no non-public Select method is found, GetMethod returns null and the call throws.
            // The boxed arguments must match an (int, int) signature.
            passwordBox.GetType().GetMethod("Select", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(passwordBox, new object[] { start, length });
        }
    }
}
