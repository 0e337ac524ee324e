/*
 * Code-behind for the master password recovery page. It subscribes to error-dialog and shell
 * navigation events in its constructor. When the shell shows this page, the view model is
 * initialised once with both password boxes and the recovery key field gets focus. When the shell
 * moves to the login container or the external navigation page, master pages are cleared and both
 * subscriptions are dropped. Keyboard and error-code handlers move focus between the recovery key,
 * password, confirmation and save controls.
 */
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Passwarden.App.Views
{
    public partial class MasterPassRecoveryPage : UserControl
    {
        private readonly IRequestUIService requestUIService;
        private readonly IShellNavigationService shellNavigationService;

        /// <summary>
        /// Ensures Initialize receives the password boxes only once per page instance, however
        /// often the page is shown.
        /// </summary>
        private bool isLoaded;

        public MasterPassRecoveryPage()
        {
            this.requestUIService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IRequestUIService>();
            this.shellNavigationService = GalaSoft.MvvmLight.Ioc.SimpleIoc.Default.GetInstance<IShellNavigationService>();

            this.requestUIService.ErrorDialogClosed += MasterPassEnterPage_ErrorDialogClosed;
            this.shellNavigationService.Navigated += ShellNavigated;

            InitializeComponent();
        }

        private async void ShellNavigated(CustomNavigationArgs e)
        {
            if (e.Content == this) //this page is opened
            {
                if (this.isLoaded == false)
                {
                    (this.DataContext as MasterPassRecoveryViewModel).Initialize(this.PasswordBox, this.PasswordBoxConfirm);
                    this.isLoaded = true;
                }

                // Focus is requested 50 ms after the navigation event instead of inside it.
                await Task.Delay(50);

                this.RecoveryKeyTextBox.Focus();
            }
            else if (e.Content.ToString() == "UAM_WPF.UAMPageContainer" ||
                     e.Content.ToString() == "Passwarden.App.Views.ExternalNavigationPage") //user is logged in or logged out
            {
                // After these handlers are removed this instance gets no further navigation or
                // error events.
                this.shellNavigationService.ClearMasterPages();

                this.requestUIService.ErrorDialogClosed -= MasterPassEnterPage_ErrorDialogClosed;
                this.shellNavigationService.Navigated -= ShellNavigated;
            }

            // Runs for every navigation event, whether this page is shown or left, so typed
            // passwords and validation marks never carry over between visits.
            this.PasswordBox.Clear();
            this.PasswordBoxConfirm.Clear();

            var viewModel = this.DataContext as MasterPassRecoveryViewModel;

            if (viewModel?.PassValidationRules != null)
            {
                foreach (var field in viewModel.PassValidationRules)
                {
                    field.ValidationStatus = ValidationStatus.NotChanged;
                }
            }
        }

        private async void StackPanel_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var name = (e.OriginalSource as FrameworkElement).Name;

            // Return walks the recovery key, then the password, then the confirmation, and saves
            // only from the confirmation box while SaveButton is enabled. Up is ignored on the
            // recovery key because it is the first field. Down is swallowed on SaveButton so focus
            // stops there.
            if (e.Key == Key.Return && (e.OriginalSource is PasswordBox || name == "RecoveryKeyTextBox"))
            {
                if (name == "RecoveryKeyTextBox")
                {
                    this.PasswordBox.Focus();
                }
                else if (name == "PasswordBox")
                {
                    this.PasswordBoxConfirm.Focus();
                }
                else if (name == "PasswordBoxConfirm" && this.SaveButton.IsEnabled)
                {
                    await (this.DataContext as MasterPassRecoveryViewModel).InternalSaveMasterPassCommand();
                }
            }
            else if (e.Key == Key.Up && name != "RecoveryKeyTextBox")
            {
                FocusHelper.MoveToPrevUIElement(e);
            }
            else if (e.Key == Key.Down)
            {
                if (e.OriginalSource != this.SaveButton)
                {
                    FocusHelper.MoveToNextUIElement(e);
                }
                else
                {
                    e.Handled = true;
                }
            }
            
        }

        /// <summary>
        /// After a 100 ms delay, focus goes to the field tied to the error code: 129 or 9303 the
        /// password box, 9302 the confirmation box, 3 the recovery key. Any other code leaves focus
        /// unchanged.
        /// </summary>
        private async void MasterPassEnterPage_ErrorDialogClosed(string message, int code = -1)
        {
            await Task.Delay(100);

            if (code == 129 || code == 9303)
            {
                this.PasswordBox.Focus();
            }
            else if (code == 9302)
            {
                this.PasswordBoxConfirm.Focus();
            }
            else if (code == 3)
            {
                this.RecoveryKeyTextBox.Focus();
            }
        }

        /// <summary>
        /// Clears the recovery key on unload; the password boxes are cleared on navigation instead.
        /// </summary>
        private void NavigationContent_UNLoaded(object sender, RoutedEventArgs e)
        {
            this.RecoveryKeyTextBox.Text = "";
        }
    }
}
