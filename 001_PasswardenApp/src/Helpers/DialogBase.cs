/*
 * Serves as the base window for dialogs owned by the main window, which fade in and out and dim
 * the main window behind them. ShowAsync counts open dialogs, starts the fade-in and shows the
 * dialog through AsyncDialogHelper. The first close request is cancelled so the fade-out can run,
 * and the window really closes when that animation completes. A static count shared by all dialogs
 * makes only the first dialog fade the dimming mask in, and only the last one fade it out. A
 * logout or deactivation-timer message aborts any dialog except InfoDialog the same way.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.AppServices;
using Passwarden.App.Models;
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace Passwarden.App.Helpers
{
    public class DialogBase : Window
    {
        /// <summary>
        /// Raised in ShowAsync and lowered after the fade-out closes a window, clamped at 0. The
        /// mask fades only while the count is 1.
        /// </summary>
        private static int openDialogsCount = 0;

        public event Action AfterClosedAnimation;
        public event Action CloseButtonClicked;

        private IMessenger messenger;

        /// <summary>
        /// Set when a logout or deactivation-timer message closed the dialog, so callers can tell
        /// this from a normal close.
        /// </summary>
        public bool WasAborted { get; private set; }

        public DialogBase(bool showClose = false) : base()
        {
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            // Both messages route to OnLogout. The registrations are removed by
            // messenger.Unregister(this) when HideAnimation runs.
            messenger.Subscribe(AppMessages.Logout, this, OnLogout, true);
            messenger.Subscribe(AppMessages.AppDeactivatingTimer, this, OnLogout, true);
            this.ResizeMode = ResizeMode.NoResize;
            // Application.Current.MainWindow must already exist: it owns and centres the dialog,
            // and the animations reach its mask rectangle through it.
            this.Owner = Application.Current.MainWindow;
            this.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            this.SizeToContent = SizeToContent.Height;

            if (showClose)
            {
                this.Style = this.FindResource("BorderlessDialogStyle") as Style;
                // The close button is looked up on Loaded, after the template has built the visual
                // tree. The non-close style gets no click handler.
                this.Loaded += DialogBase_Loaded;
            }
            else
            {
                this.Style = this.FindResource("BorderlessDialogStyleNonClose") as Style;
            }

        }

        private void DialogBase_Loaded(object sender, RoutedEventArgs e)
        {
            var btnClose = this.FindVisualChild<Button>("btnClose");
            if (btnClose != null)
            {
                // The click only raises CloseButtonClicked. Closing the dialog is left to whoever
                // handles that event.
                btnClose.Click += (clickSender, clickArgs) => CloseButtonClicked?.Invoke();
            }
        }

        public async Task<bool?> ShowAsync()
        {
            // Incremented before ShowAnimation so that the first open dialog sees a count of 1 and
            // fades the mask in.
            openDialogsCount++;
            ShowAnimation();
            // Hooked only when shown, so the first Close request is intercepted to play the
            // fade-out.
            this.Closing += DialogBase_Closing;
            return await AsyncDialogHelper.ShowAsync(this);
        }

        private async void OnLogout()
        {
            // InfoDialog stays open across logout and keeps its messenger registration.
            if (this is Views.InfoDialog)
            {
                return;
            }
            WasAborted = true;
            // Unhooking first means the Close that HideAnimation calls after the fade-out is not
            // cancelled again.
            this.Closing -= DialogBase_Closing;
            HideAnimation();
            // After one second, well past the 0.3 s fades, the mask is hidden outright, even if
            // other dialogs still count as open.
            await Task.Delay(1000);
            var mask = (Application.Current.MainWindow.Content as Grid)?.Children[1] as Rectangle;
            mask.Visibility = Visibility.Hidden;
        }

        private void DialogBase_Closing(object sender, CancelEventArgs e)
        {
            // Removing the handler before cancelling makes this one-shot: the later Close from the
            // animation's Completed handler goes through.
            this.Closing -= DialogBase_Closing;
            e.Cancel = true;
            HideAnimation();
        }

        private void ShowAnimation()
        {
            // Only the first open dialog fades the mask from 0 to 0.4 opacity. A nested dialog
            // appears over the window that is already dimmed.
            if (openDialogsCount == 1)
            {
                var mask = (Application.Current.MainWindow.Content as Grid)?.Children[1] as Rectangle;
                if (mask != null)
                {
                    var theme = SimpleIoc.Default.GetInstance<IThemeService>().Theme;
                    mask.Visibility = Visibility.Visible;
                    // The mask colour contrasts with the theme: white on Dark, black otherwise.
                    mask.Fill = new SolidColorBrush(theme == Theme.Dark ? Colors.White : Colors.Black);
                    var doubleAnimation = new DoubleAnimation
                    {
                        From = 0,
                        To = 0.4,
                        Duration = new Duration(TimeSpan.FromSeconds(0.3))
                    };
                    mask.BeginAnimation(OpacityProperty, doubleAnimation);
                }
            }

            var animation = new DoubleAnimation
            {
                From = 0,
                To = 1,
                Duration = new Duration(TimeSpan.FromSeconds(0.3))
            };
            this.BeginAnimation(OpacityProperty, animation);
        }

        private void HideAnimation()
        {

            // The count still includes this dialog here, so 1 means it is the last open one and
            // the mask fades out. With two dialogs open, the mask stays.
            if (openDialogsCount == 1)
            {
                var mask = (Application.Current.MainWindow.Content as Grid)?.Children[1] as Rectangle;
                if (mask != null)
                {
                    var theme = SimpleIoc.Default.GetInstance<IThemeService>().Theme;
                    var doubleAnimation = new DoubleAnimation
                    {
                        From = 0.4,
                        To = 0,
                        Duration = new Duration(TimeSpan.FromSeconds(0.3))
                    };
                    // Hidden once faded, so the mask no longer covers or takes input for the main
                    // window.
                    doubleAnimation.Completed += (sender, e) => { mask.Visibility = Visibility.Hidden; };
                    mask.BeginAnimation(OpacityProperty, doubleAnimation);
                }
            }

            var animation = new DoubleAnimation
            {
                From = 1,
                To = 0,
                Duration = new Duration(TimeSpan.FromSeconds(0.3))
            };
            animation.Completed += (sender, e) =>
            {
                Close();
                // Lowered only after the window has closed, and clamped at 0 in case HideAnimation
                // runs for a dialog that was never counted, such as one aborted by logout before
                // ShowAsync.
                openDialogsCount--;
                if (openDialogsCount < 0)
                {
                    openDialogsCount = 0;
                }
                AfterClosedAnimation?.Invoke();
            };
            this.BeginAnimation(OpacityProperty, animation);
            // Unregistering at the start of the fade means a logout arriving during the 0.3 s
            // animation cannot run HideAnimation a second time.
            messenger.Unregister(this);
        }
    }
}
