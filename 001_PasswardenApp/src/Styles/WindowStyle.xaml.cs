/*
 * Backs a window template whose close, maximize/restore and minimize buttons act on the window
 * that owns the clicked button. When the template content loads, the handler remembers that window
 * and re-checks its height on every state change.
 */
using System.Windows;
using System.Windows.Controls;
using Passwarden.App.Helpers;
using System.Windows.Forms;

namespace Passwarden.App.Styles
{
    public partial class WindowStyle : ResourceDictionary
    {
        /// <summary>
        /// Set when the template's content loads and on each state change of that window; border updates depend on it.
        /// </summary>
        private Window window;

        /// <summary>
        /// Static, so one subscription hears the back-button Loaded of every window using this
        /// style; the sender is the button itself.
        /// </summary>
        public static event RoutedEventHandler BackButtonLoaded;

        public WindowStyle()
        {
            InitializeComponent();
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            ((Window)((FrameworkElement)sender).TemplatedParent).Close();
        }

        private void btnRestore_Click(object sender, RoutedEventArgs e)
        {
            Window senderWindow = (Window)((FrameworkElement)sender).TemplatedParent;
            // Only Normal goes to Maximized; Maximized or Minimized both go back to Normal.
            if (senderWindow.WindowState == WindowState.Normal)
            {
                senderWindow.WindowState = WindowState.Maximized;
            }
            else
            {
                senderWindow.WindowState = WindowState.Normal;
            }
        }

        private void btnMinimize_Click(object sender, RoutedEventArgs e)
        {
            ((Window)((FrameworkElement)sender).TemplatedParent).WindowState = WindowState.Minimized;
        }

        private void btnBack_Loaded(object sender, RoutedEventArgs e)
        {
            BackButtonLoaded?.Invoke(sender, e);
        }

        private void WindowContent_Loaded(object sender, RoutedEventArgs e)
        {
            Window loadedWindow = (Window)((FrameworkElement)sender).TemplatedParent;
            window = loadedWindow;
            // Captures loadedWindow so the shared field points back at whichever window last
            // changed state before UpdateBorder reads it.
            loadedWindow.StateChanged += (s1, e1) => 
            {
                window = loadedWindow;
                UpdateBorder();
            };
            UpdateBorder();
        }

        private void UpdateBorder()
        {
            if (window.WindowState == WindowState.Normal)
            {
                // Window bigger than screen size
                Size size = ApplicationHelper.GetHostingScreenSize(Screen.PrimaryScreen.DeviceName);
                // Uses the primary screen's height. Example: screen 1080, window 1050;
                // 1050+70=1120 exceeds 1080, so height becomes 1010 and top 5.
                if ((window.Height + 70) > size.Height)
                {
                    window.Height = size.Height - 70;
                    window.Top = 5;
                }
            }
        }
    }
}
