/*
 * Builds the dashboard card for an expiring or expired item. Setting State chooses the localized
 * title and text, and the constructor goes through that setter so a new problem already has both.
 * GenerateXamlCode stacks title, text and a help link in a card sized from the base Width, and
 * Action does nothing.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Passwarden.App.Helpers;
using LiteDB;
using Passwarden.App.Models;

namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public class ExpiringDateProblem : Problem
    {
        private ExpiringState state;

        /// <summary>
        /// Only Expired selects the expired strings; every other state falls through to the
        /// expiring-soon strings. A card built earlier keeps the strings it was given, since
        /// GenerateXamlCode copies Text and Title at build time.
        /// </summary>
        public ExpiringState State
        {
            get
            {
                return state;
            }
            set
            {
                state = value;
                if (state == ExpiringState.Expired)
                {
                    Text = "EXPIRED_TEXT".GetLocalizedString();
                    Title = "EXPIRED_TITLE".GetLocalizedString();
                }
                else
                {
                    Text = "EXPIRING_SOON_TEXT".GetLocalizedString();
                    Title = "EXPIRING_SOON_TITLE".GetLocalizedString();
                }
            }
        }

        public ExpiringDateProblem(ExpiringState state)
        {
            State = state;
        }

        /// <summary>
        /// Has no effect, and the card built below offers no button that would call it.
        /// </summary>
        public override void Action(object param)
        {
        }
        public override FrameworkElement GenerateXamlCode()
        {
            // Both panel and border are 20 wider than the base Width, for example 440 when Width
            // is 420. Height stays automatic, so the card grows with the text.
            StackPanel stackPanel = new StackPanel()
            {
                Height = double.NaN,
                Width = Width+20,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F65A5A")),
                Margin = new Thickness(0, 0, 0, 10),
            };
            Border border = new Border()
            {
                Height = double.NaN,
                Width = Width + 20,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F65A5A")),
                CornerRadius = new CornerRadius(0)
            };
            TextBlock oTextBlockTitle = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                Padding = new Thickness(15, 5, 15, 0),
                Text = Title,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                FontSize = FontSize,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontWeight = FontWeights.Bold
            };
            TextBlock oTextBlockText = new TextBlock()
            {
                Text = Text,
                TextAlignment = System.Windows.TextAlignment.Justify,
                Padding = new Thickness(15, 0, 15, 10),
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                FontSize = FontSize,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            // The link is the last child of the vertical stack and is right-aligned, so it sits
            // under the text at the card's right edge.
            TextBlock oTextBlockWhyMessageWasReceivedLink = new TextBlock()
            {
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = FontSize,
                VerticalAlignment = VerticalAlignment.Bottom,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
                TextAlignment = System.Windows.TextAlignment.Justify
            };
            var whyMessageReceivedLink = new Hyperlink();
            whyMessageReceivedLink.Inlines.Add(new Run() { Text = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString() });
            whyMessageReceivedLink.Foreground = new SolidColorBrush(Colors.White);
            whyMessageReceivedLink.Click += new RoutedEventHandler(Hyperlink_Click);
            oTextBlockWhyMessageWasReceivedLink.Inlines.Add(whyMessageReceivedLink);
            stackPanel.Children.Add(oTextBlockTitle);
            stackPanel.Children.Add(oTextBlockText);
            stackPanel.Children.Add(oTextBlockWhyMessageWasReceivedLink);
            // The border is returned to the caller and adds 10 of spacing above the card.
            border.Margin = new Thickness(0, 10, 0, 0);
            border.Child = stackPanel;
            return border;
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the security-dashboard help page at its expiring-items anchor, with
            // UriHelper's locale segment between the base address and the path.
            Win7Hepler.LaunhcUriFromHelper(new Uri("https://www.vendor.example/passwarden"+ UriHelper.GetLocaleForUrl() + "features/security-dashboard#expiring"));
        }
    }
}
