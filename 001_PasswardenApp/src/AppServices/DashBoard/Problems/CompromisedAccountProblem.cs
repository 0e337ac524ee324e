/*
 * Builds the dashboard card for a compromised-account finding and runs its action.
 * GenerateXamlCode assembles a fixed-width card with an expandable description and a help link. It
 * adds an action button only when this vault's permission mask, read from the shared SyncService,
 * allows it. Action asks the view model of the currently selected navigation record to mark the
 * breach named in the info as irrelevant for this vault.
 */
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Controls;
using RpcClientExtended.DataObjects;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using Passwarden.App.Helpers;
using Passwarden.App.Models;
using Passwarden.App.ViewModels;
using Application = System.Windows.Application;

namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public class CompromisedAccountProblem : Problem
    {
        /// <summary>
        /// Resolved once from the SimpleIoc container in the static constructor and shared by every
        /// instance, so a SyncService must be registered before this class is first used.
        /// </summary>
        private static SyncService syncService;
        private string vaultUUID;

        public HaveIBeenPwnedInfo info { get; set; }

        static CompromisedAccountProblem() { syncService = SimpleIoc.Default.GetInstance<SyncService>(); }

        public CompromisedAccountProblem(HaveIBeenPwnedInfo info, string vaultUUID)
        {
            this.vaultUUID = vaultUUID;
            this.info = info;
            Text = info.Description;
            Title = "COMPROMISED_ACCOUNT_TITLE".GetLocalizedString();
        }

        public override void Action(object param)
        {
            // The target is the record selected in the navigation view at click time, not anything
            // stored on this problem.
            object selectedItem = InternalNavigationView.StaticSelectedItem;
            try
            {
                // If nothing is selected or the selection is not an InternalNavigationRecordItem,
                // this throws and the empty catch below swallows it, so the click does nothing.
                var tmp = (selectedItem as InternalNavigationRecordItem).ViewModel;
                tmp.MarkAsIrrelevant(vaultUUID, info.Name);
            }
            catch
            {
            }
        }

        /// <summary>
        /// The expander handler toggles this flag. It lives on the problem rather than on a card,
        /// so each GenerateXamlCode call resets it and the new card starts collapsed.
        /// </summary>
        private bool iSExpanded { get; set; } = false;
        public override FrameworkElement GenerateXamlCode()
        {
            iSExpanded = false;
            StackPanel stackPanel = new StackPanel()
            {
                Height = double.NaN,
                Width = 440,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F65A5A")),
                Margin = new Thickness(0, 0, 0, 10),
            };
            // Holds only the description and caps it at 40 while collapsed; the expander lifts and
            // restores this cap.
            StackPanel descriptionStackPanel = new StackPanel()
            {
                Name = "descPanel",
                MaxHeight = 40,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F65A5A")),
            };
            Border border = new Border()
            {
                Height = double.NaN,
                Width = 440,
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#F65A5A")),
                CornerRadius = new CornerRadius(0)
            };
            TextBlock oTextBlockTitle = new TextBlock()
            {
                TextWrapping = TextWrapping.Wrap,
                Padding = new Thickness(15, 5, 15, 10),
                Text = Title,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                FontSize = FontSize,
                HorizontalAlignment = HorizontalAlignment.Left,
                FontWeight = FontWeights.Bold
            };
            TextBlock oTextBlockText = new TextBlock()
            {
                Text = Text,
                Padding = new Thickness(15, 0, 15, 0),
                TextWrapping = TextWrapping.Wrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                FontSize = FontSize,
                HorizontalAlignment = HorizontalAlignment.Left,
            };
            // Single-cell grid with no rows or columns defined, holding the action button and help
            // link together; 420 wide plus the 10 left margin fits inside the 440 card.
            Grid childgrid = new Grid()
            {
                Height = 30,
                Width = 420,
                Margin = new Thickness(10, 0, 0, 0),
            };
            // Capped at 250 wide with ellipsis trimming; the tooltip carries the same localized
            // text, so a cut-off label can still be read.
            TextBlock oTextBlockWhyMessageWasReceivedLink = new TextBlock()
            {
                Foreground = new SolidColorBrush(Colors.White),
                FontSize = FontSize,
                TextTrimming = TextTrimming.CharacterEllipsis,
                MaxWidth = 250,
                ToolTip = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString(),
                Padding = new Thickness(0, 0, 0, 0),
                Margin = new Thickness(0,0,10,0),
                HorizontalAlignment = HorizontalAlignment.Right,
            };
            var whyMessageReceivedLink = new Hyperlink();
            whyMessageReceivedLink.Inlines.Add(new Run() { Text = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString() });
            whyMessageReceivedLink.Foreground = new SolidColorBrush(Colors.White);
            whyMessageReceivedLink.Click += new RoutedEventHandler(Hyperlink_Click);
            oTextBlockWhyMessageWasReceivedLink.Inlines.Add(whyMessageReceivedLink);
            // Starts at VIEWER and is replaced by the access type decoded from the mask of the
            // first live (Removed == 0) synced entry for this vault. If no entry matches, VIEWER
            // stays; with several matches, the collection's enumeration order decides.
            AccessType accessType = AccessType.VIEWER;
            foreach (var el in syncService.syncedTypes.Keys)
            {
                if (el.Removed == 0 && el.VaultUUID == vaultUUID)
                {
                    accessType = PermissionMaskHelper.GetAccessTypeFromMask(el?.PermissiomMask ?? 0ul);
                    break;
                }
            }
            Button buttonExpander = new Button()
            {
                Height = 20,
                Content = "SHOW_MORE".GetLocalizedString(),
                Background=Brushes.Transparent,
                HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
                Foreground= Brushes.White,
                Margin = new Thickness(0,5,15,0),
            };
            // The handler captures this card's local panels and button, so it resizes only this
            // card, but the flag it toggles is the instance field.
            buttonExpander.Click += delegate(object sender, RoutedEventArgs e)
            {
                if (!iSExpanded)
                {
                    buttonExpander.Content = "SHOW_LESS".GetLocalizedString();
                    // Lifts the cap and returns the panel to automatic height so the full
                    // description is laid out.
                    descriptionStackPanel.MaxHeight = double.PositiveInfinity;
                    descriptionStackPanel.Height = double.NaN;
                    // The description height is NaN (auto) here, so both sums come out NaN and the
                    // card and its border grow with the content.
                    stackPanel.Height += descriptionStackPanel.Height;
                    border.Height += descriptionStackPanel.Height - 40;
                    iSExpanded = true;
                }
                else
                {
                    // Collapsing restores the 40 height and cap on the description and returns the
                    // card and border to automatic height so they shrink back.
                    buttonExpander.Content = "SHOW_MORE".GetLocalizedString();
                    descriptionStackPanel.Height = 40;
                    descriptionStackPanel.MaxHeight = 40;
                    stackPanel.Height = double.NaN;
                    border.Height = double.NaN;
                    iSExpanded = false;
                }
            };
            buttonExpander.Style = (Style)Application.Current.Resources["MahApps.Styles.Button.Chromeless"];

            // The action button is added only when the vault's access type differs from the enum's
            // default value; otherwise the card offers just the expander and link.
            if (accessType != default(AccessType))
            {
                Button MarkAsIrrelevantButton = new Button()
                {
                    Content = "MARK_AS_IRRELEVANT".GetLocalizedString(),
                    Background = new SolidColorBrush(Colors.White),
                    Margin = new Thickness(0, 5, 0, 0),
                    HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                };
                MarkAsIrrelevantButton.Click += delegate (object sender, RoutedEventArgs e)
                {
                    Action(null);
                };
                childgrid.Children.Add(MarkAsIrrelevantButton);
            }
            // Both children sit in the grid's single cell, so the button's left alignment and the
            // link's right alignment place them at opposite ends of the row, with the link at the
            // bottom.
            oTextBlockWhyMessageWasReceivedLink.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
            oTextBlockWhyMessageWasReceivedLink.VerticalAlignment = VerticalAlignment.Bottom;
            childgrid.Children.Add(oTextBlockWhyMessageWasReceivedLink);
            stackPanel.Children.Add(oTextBlockTitle);
            descriptionStackPanel.Children.Add(oTextBlockText);
            stackPanel.Children.Add(descriptionStackPanel);
            stackPanel.Children.Add(buttonExpander);
            stackPanel.Children.Add(childgrid);
            // The caller receives the border, which wraps the whole stack and adds 10 of spacing
            // above the card.
            border.Margin = new Thickness(0, 10, 0, 0);
            border.Child = stackPanel;
            return border;
        }

        public void ActionExpand(Button sender)
        {
        }

        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // Opens the security-dashboard help page at its compromised-accounts anchor, inserting
            // the locale segment from UriHelper between the base address and the path.
            Win7Hepler.LaunhcUriFromHelper(new Uri("https://www.vendor.example/passwarden" + UriHelper.GetLocaleForUrl() + "features/security-dashboard#compromised"));
        }
    }
}
