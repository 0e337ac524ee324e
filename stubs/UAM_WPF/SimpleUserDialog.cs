// Plain stand-in for the sign-in UI library's message dialog: a title, a text and one or two
// buttons; ResultObject tells which button closed it.
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace UAM_WPF
{
    public enum SimpleDialogResult { None, button1LeftPositive, button2RightNegative }

    public class SimpleUserDialog : Window
    {
        /// <summary>A null button2 leaves the dialog one button.</summary>
        public SimpleUserDialog(string title, string text, string button1, string button2)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(Choice(button1, SimpleDialogResult.button1LeftPositive));
            if (button2 != null)
            {
                buttons.Children.Add(Choice(button2, SimpleDialogResult.button2RightNegative));
            }
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                MaxWidth = 420,
                Children =
                {
                    new TextBlock { Text = title, FontWeight = FontWeights.Bold },
                    new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 8, 0, 16) },
                    buttons,
                },
            };
        }

        public SimpleDialogResult ResultObject { get; private set; }

        /// <summary>Shows the dialog and completes when it is closed.</summary>
        public Task ShowAsync()
        {
            ShowDialog();
            return Task.CompletedTask;
        }

        private Button Choice(string text, SimpleDialogResult result)
        {
            var button = new Button { Content = text, MinWidth = 80, Margin = new Thickness(8, 0, 0, 0) };
            button.Click += (s, e) =>
            {
                ResultObject = result;
                Close();
            };
            return button;
        }
    }
}
