/*
 * Builds the dashboard card for a vulnerable password and its fix-up action. Title and text arrive
 * ready-made, and GenerateXamlCode lays out a fixed-height card. When the vault's permission mask
 * from the shared SyncService yields a non-default access type, the card also gets a
 * change-password button. Clicking that button runs Action, which opens the currently selected
 * navigation record in edit mode.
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
using Passwarden.App.Models;

namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public class VulnerablePasswordProblem : Problem
    {
        private static IMessenger messenger;
        private static SyncService syncService;
        private string vaultUUID;
        /// <summary>
        /// Runs once before first use, so SyncService and IMessenger must already be registered in
        /// SimpleIoc.
        /// </summary>
        static VulnerablePasswordProblem()
        {
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
        }

        public VulnerablePasswordProblem(string title, string text, string vaultUUID)
        {
            Title = title;
            Text = text;
            this.vaultUUID = vaultUUID;
        }

        public override void Action(object param)
        {
            // Works on the navigation selection at click time; a missing or non-record selection
            // throws, and the empty catch turns the click into a no-op.
            object selectedItem = InternalNavigationView.StaticSelectedItem;
            try
            {
                var tmp = (selectedItem as InternalNavigationRecordItem).ViewModel;
                // The flag is set before the edit command runs, so it is already in place when
                // editing starts.
                tmp.openByProblem = true;
                tmp.StartEditCommand.Execute(false);
            }
            catch
            {
            }
        }
        public override FrameworkElement GenerateXamlCode()
        {
            // Height is fixed at 105 on both panel and border, unlike the other cards, so this
            // card does not grow with longer text.
            StackPanel stackPanel = new StackPanel()
            {
                Height = 105,
                Width = 440,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F65A5A")),
                Margin = new Thickness(0, 0, 0, 5),
            };
            Border border = new Border()
            {
                Height = 105,
                Width = 440,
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
            // Body text is drawn 2 smaller than the title, for example 12 against 14 when FontSize
            // is 14.
            TextBlock oTextBlockText = new TextBlock()
            {
                Text = Text,
                Padding = new Thickness(15, 0, 15, 10),
                TextWrapping = TextWrapping.Wrap,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                FontSize = FontSize - 2,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            // Single-cell grid pinned to the bottom of the card with 25 below it; the button and
            // link share its cell.
            Grid childgrid = new Grid()
            {
                Height = 30,
                Width = 420,
                Margin = new Thickness(0, 0, 0, 25),
                VerticalAlignment = VerticalAlignment.Bottom
            };
            TextBlock oTextBlockWhyMessageWasReceivedLink = new TextBlock()
            {
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = FontSize,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 250,
                ToolTip = 
                       "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString(),
                VerticalAlignment = VerticalAlignment.Bottom,
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0, 0, 0, 0),
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            var whyMessageReceivedLink = new Hyperlink();
            whyMessageReceivedLink.Inlines.Add(new Run() { Text = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString() });
            whyMessageReceivedLink.Foreground = new SolidColorBrush(Colors.White);
            whyMessageReceivedLink.Click += new RoutedEventHandler(Hyperlink_Click);
            oTextBlockWhyMessageWasReceivedLink.Inlines.Add(whyMessageReceivedLink);
            // Same lookup as the compromised-account card: the first live (Removed == 0) synced
            // entry for this vault decides, and VIEWER is kept when none matches.
            AccessType accessType = AccessType.VIEWER;
            foreach (var el in syncService.syncedTypes.Keys)
            {
                if (el.Removed == 0 && el.VaultUUID == vaultUUID)
                {
                    accessType = PermissionMaskHelper.GetAccessTypeFromMask(el?.PermissiomMask ?? 0ul);
                    break;
                }
            }
            // The variable is named MarkAsIrrelevantButton but the button shows the
            // change-password string, and its click calls Action to open the record for editing.
            // Left alignment keeps it on the opposite side from the right-aligned link.
            if (accessType != default(AccessType))
            {
                Button MarkAsIrrelevantButton = new Button()
                {
                    Height = 20,
                    Margin = new Thickness(5, 0, 0, 0),
                    Content = "CHANGE_PASSWORD".GetLocalizedString(),
                    Background = new SolidColorBrush(Colors.White),
                    HorizontalAlignment = HorizontalAlignment.Left
                };
                MarkAsIrrelevantButton.Click += delegate (object sender, RoutedEventArgs e)
                {
                    Action(null);
                };
                childgrid.Children.Add(MarkAsIrrelevantButton);
            }
            stackPanel.Children.Add(oTextBlockTitle);
            stackPanel.Children.Add(oTextBlockText);
            // Added after the button, so wherever the two overlap in the shared cell, the link is
            // drawn on top.
            childgrid.Children.Add(oTextBlockWhyMessageWasReceivedLink);
            stackPanel.Children.Add(childgrid);
            border.Margin = new Thickness(0, 10, 0, 0);
            border.Child = stackPanel;
            return border;
            
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the help page at its vulnerable-passwords anchor, with the locale segment from
            // UriHelper inserted before the path.
            Win7Hepler.LaunhcUriFromHelper(new System.Uri("https://www.vendor.example/passwarden" + UriHelper.GetLocaleForUrl() + "features/security-dashboard#vulnerable"));
        }
    }
}
