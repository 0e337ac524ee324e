/*
 * Represents a weak-password warning that shows text only. GenerateXamlCode builds a yellow card
 * with a bold title, body text and a help link stacked vertically, laid out like the
 * reused-password card but without the combo box row. Action has no body, so the card offers no
 * action beyond the link.
 */
using Passwarden.App.Helpers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public class WeakPasswordProblem : Problem
    {
        /// <summary>
        /// Only the title and text are stored; no records are attached to this kind of problem.
        /// </summary>
        public WeakPasswordProblem(string title, string text)
        {
            Title = title;
            Text = text;
        }
        /// <summary>
        /// Has an empty body, and nothing in the built element calls it.
        /// </summary>
        public override void Action(object param)
        {

        }

        /// <summary>
        /// Returns a new Border on each call, wrapping a StackPanel that holds the title, the text
        /// and the link, and subscribes a new click handler each time.
        /// </summary>
        public override FrameworkElement GenerateXamlCode()
        {
            // The StackPanel has no background of its own, so the yellow comes from the enclosing
            // Border; its bottom margin is 10, where the reused card uses 5.
            StackPanel grid = new StackPanel();
            grid.Height = double.NaN;
            grid.Width = 440d;
            grid.Margin = new Thickness(0, 0, 0, 10);
            Border _ = new Border() { Height = double.NaN, Width = 440, Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E7C351")), CornerRadius = new CornerRadius(0) };

            TextBlock title = new TextBlock();
            title.TextWrapping = TextWrapping.Wrap;
            title.Padding = new Thickness(15, 5, 15, 0);
            title.Text = Title;
            title.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            title.FontSize = FontSize;
            title.HorizontalAlignment = HorizontalAlignment.Left;
            title.FontWeight = FontWeights.Bold;

            TextBlock text = new TextBlock();
            text.Text = Text;
            text.Padding = new Thickness(15, 0, 15, 10);
            text.TextWrapping = TextWrapping.Wrap;
            text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            // With the default FontSize of 14, the body text is drawn at 12.
            text.FontSize = FontSize - 2;
            text.HorizontalAlignment = HorizontalAlignment.Left;

            TextBlock urlTextBlock = new TextBlock();
            urlTextBlock.Foreground = new SolidColorBrush(Colors.White);
            urlTextBlock.FontSize = FontSize;
            urlTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            urlTextBlock.MaxWidth = 250;
            urlTextBlock.ToolTip = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString();
            urlTextBlock.Padding = new Thickness(0, 0, 0, 0);
            urlTextBlock.Margin = new Thickness(0, 0, 15, 0);
            urlTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
            // Stacked last and right-aligned, so the link sits at the card's lower right.
            urlTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.Inlines.Add(new Run { Text = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString() });
            hyperlink.Foreground = new SolidColorBrush(Colors.White);
            hyperlink.Click += Hyperlink_Click;

            urlTextBlock.Inlines.Add(hyperlink);


            grid.Children.Add(title);
            grid.Children.Add(text);
            grid.Children.Add(urlTextBlock);


            _.Margin = new Thickness(0, 10, 0, 0);
            _.Child = grid;
            return _;
        }

        /// <summary>
        /// Opens the help page's weak-password section, inserting the locale segment from UriHelper
        /// into the path; there is no await despite the async modifier.
        /// </summary>
        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Win7Hepler.LaunhcUriFromHelper(new System.Uri($"https://www.zalsator.com/passwarden" +
                $"{UriHelper.GetLocaleForUrl()}features/security-dashboard#weak"));
        }
    }


}
