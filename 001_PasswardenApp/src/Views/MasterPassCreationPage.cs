/*
 * Handles the view side of creating a master password. It resolves the UI request and shell
 * navigation services from the container and listens to both. On each navigation it either
 * prepares itself (one-time view model setup, then focus on the first box) or, when the shell
 * moves to one of two named container pages, clears the master pages and unsubscribes. Return
 * moves between the boxes and submits. Closing an error dialog puts focus back on the box that
 * matches the error code.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Lógica de interacción para MasterPassCreationPage.xaml
    /// </summary>
    public partial class MasterPassCreationPage : UserControl
    {
        /// <summary>
        /// A logger is fetched from the default manager on every access rather than stored.
        /// </summary>
        private MetroLog.ILogger Logger => MetroLog.LogManagerFactory.DefaultLogManager.GetLogger<MasterPassCreationPage>();

        private IRequestUIService requestUIService;
        private IShellNavigationService shellNavigationService;
        /// <summary>
        /// Guards the one-time Initialize call, which receives both password boxes.
        /// </summary>
        private bool isLoaded = false;

        public MasterPassCreationPage()
        {
            try
            {
                requestUIService = SimpleIoc.Default.GetInstance<IRequestUIService>();
                shellNavigationService = SimpleIoc.Default.GetInstance<IShellNavigationService>();

                // These subscriptions are removed only in the navigation branch that leaves for
                // the container pages.
                requestUIService.ErrorDialogClosed += MasterPassEnterPage_ErrorDialogClosed;
                shellNavigationService.Navigated += ShellNavigated;

                InitializeComponent();
            }
            catch(Exception E)
            {
                // A failure here is logged, not thrown, so the page can exist without its services
                // or its markup loaded.
                Logger.Info("Exception at ctor MasterPassCreationPage : " + E.Message, null);
            }
        }

        private async void ShellNavigated(CustomNavigationArgs e)
        {
            try
            {
                // Navigated fires for every page, so the handler first checks whether this page is
                // the new content.
                if (e.Content == this)
                {
                    if (!isLoaded)
                    {
                        (DataContext as MasterPassCreationViewModel).Initialize(PasswordBox, PasswordBoxConfirm);
                        isLoaded = true;
                    }

                    // Focus is requested 50 ms after the navigation instead of immediately.
                    await Task.Delay(50);
                    PasswordBox.Focus();
                }
                else if (e.Content.ToString() == "UAM_WPF.UAMPageContainer" || e.Content.ToString() == "Passwarden.App.Views.ExternalNavigationPage")
                {
                    shellNavigationService.ClearMasterPages();
                    requestUIService.ErrorDialogClosed -= MasterPassEnterPage_ErrorDialogClosed;
                    shellNavigationService.Navigated -= ShellNavigated;
                }

                // This runs on every navigation, whether to this page or away from it, so typed
                // text never survives a page change.
                PasswordBox.Clear();
                PasswordBoxConfirm.Clear();

                MasterPassRecoveryViewModel recoveryViewModel = this.DataContext as MasterPassRecoveryViewModel;
                if (recoveryViewModel != null && recoveryViewModel.PassValidationRules != null)
                {
                    foreach (MultipleValidationField item in recoveryViewModel.PassValidationRules)
                    {
                        item.ValidationStatus = ValidationStatus.NotChanged;
                    }
                }
            }
            catch(Exception E)
            {
                Logger.Info("Exception at ShellNavigated : " + E.Message, null);
            }
        }

        private async void Grid_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Return in the first box advances to the confirmation box. Return in the confirmation
            // box submits only while NextButton is enabled, so the key obeys the same condition as
            // the button.
            if (e.Key == Key.Return && e.OriginalSource is PasswordBox)
            {
                string firstPasswordBox = (e.OriginalSource as FrameworkElement).Name;
                if (firstPasswordBox == "PasswordBox")
                {
                    PasswordBoxConfirm.Focus();
                }
                else if (firstPasswordBox == "PasswordBoxConfirm" && NextButton.IsEnabled)
                {
                    await (this.DataContext as MasterPassCreationViewModel).InternalCreateMasterPass();
                }
            }
            else if (e.Key == Key.Up && (e.OriginalSource is Hyperlink || (e.OriginalSource as FrameworkElement).Name != "PasswordBox"))
            {
                // Up moves back from anything except the first box.
                FocusHelper.MoveToPrevUIElement(e);
            }
            else if (e.Key == Key.Down)
            {
                // Down is swallowed, so it never moves focus.
                e.Handled = true;
            }
        }

        private async void MasterPassEnterPage_ErrorDialogClosed(string message, int code = -1)
        {
            await Task.Delay(100);

            // The focus target depends on the code: 9302 selects the confirmation box, 129 and
            // 9303 select the first box, and any other code leaves focus unchanged.
            if (code == 9302)
            {
                PasswordBoxConfirm.Focus();
            }
            else if (code == 129 ||
                         code == 9303)
            {
                PasswordBox.Focus();
            }
        }
    }
}
