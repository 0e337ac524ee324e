/*
 * Represents one reused-password warning: the record it concerns plus the other records that share
 * the password. GenerateXamlCode builds a yellow card with a title, body text, a combo box listing
 * the other records and a help link. Choosing a record in the combo box calls Action, which finds
 * that record's vault among the sync service's synced types, switches the navigation view to that
 * vault and record, and sends a collapse message. The combo box's reveal button stores this
 * problem and all involved record UUIDs in static fields, then navigates to the selected-problems
 * view with ProblemType.RevealAll.
 */
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.Helpers.DashBoard;
using RpcClientExtended.DataObjects;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Passwarden.App.AppServices.DashBoard.Problems
{
    public class ReusedPasswordProblem : Problem
    {
        /// <summary>
        /// These services are resolved once from SimpleIoc by the static constructor and shared by
        /// every instance, so they must be registered before this type is first used.
        /// </summary>
        private static IMessenger messenger;
        private static SyncService syncService;
        private static IExternalNavigationService externalNavigationService;
        private static ViewModels.ExternalNavigationViewModel externalNavigationView;
        /// <summary>
        /// A copy of the caller's list made in the constructor, so later changes to that list do
        /// not alter this problem; the combo box lists these records.
        /// </summary>
        public List<PasswordRecord> anotherRecords;
        public PasswordRecord thisRecord;
        /// <summary>
        /// Shared across all instances and overwritten by each reveal press, so it holds only the
        /// most recently revealed problem.
        /// </summary>
        public static ReusedPasswordProblem problemForShow;

        /// <summary>
        /// Rebuilt on each reveal press as the other records' UUIDs followed by this record's UUID.
        /// </summary>
        public static List<string> anotherRecordsForShow;


        static ReusedPasswordProblem()
        {
            syncService = SimpleIoc.Default.GetInstance<SyncService>();
            messenger = SimpleIoc.Default.GetInstance<IMessenger>();
            externalNavigationService = SimpleIoc.Default.GetInstance<IExternalNavigationService>();
            externalNavigationView = SimpleIoc.Default.GetInstance<ViewModels.ExternalNavigationViewModel>();
        }

        /// <summary>
        /// The list object is copied but the records in it are not; passing a null list throws
        /// ArgumentNullException from the List constructor.
        /// </summary>
        public ReusedPasswordProblem(string title, string text, List<PasswordRecord> passwords, PasswordRecord password)
        {
            Title = title;
            Text = text;
            anotherRecords = new List<PasswordRecord>(passwords);
            thisRecord = password;
        }
        /// <summary>
        /// Although marked async, this method has no awaits and runs synchronously. Only a
        /// PasswordRecord is acted on; any other value, such as the combo box's localized summary
        /// string, does nothing.
        /// </summary>
        public override async void Action(object param)
        {
            
           
            if (param is PasswordRecord record)
            {
                // Any exception during lookup or navigation is swallowed by the empty catch, so
                // failures are silent.
                try
                {
                    // If no vault with Removed equal to 0 matches the record's VaultUUID, this
                    // stays null and the later vault.VaultUUID access throws, which the catch
                    // absorbs.
                    RpcVault vault = null;
                    foreach (var item in syncService.syncedTypes.Keys)
                    {
                        if (item.Removed == 0 && item.VaultUUID == record.record.VaultUUID)
                        {
                            vault = item;
                            // The result is discarded; ToList only forces the returned sequence to
                            // be enumerated in full.
                            syncService.GetRecordTypesForVault(item).ToList();

                            break;

                        }
                    }
                    // Navigation to the vault and record happens first, and the collapse message
                    // is sent afterwards.
                    externalNavigationView.ChangeSelectedVaultByCode(vault.VaultUUID, record.record.RecordUUID);
                    messenger.SendEx(Helpers.AppMessages.CollapseAnimation);
                }
                catch
                {

                }
            }
        }


        /// <summary>
        /// Builds a new tree on every call: a Border containing a StackPanel with the title, the
        /// text and a two-column Grid holding the combo box and the help link. Each call subscribes
        /// fresh handlers bound to this instance.
        /// </summary>
        public override FrameworkElement GenerateXamlCode()
        {
            StackPanel grid = new StackPanel();
            grid.Height = double.NaN;
            grid.Width = 440d;
            grid.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#E7C351"));
            grid.Margin = new Thickness(0, 0, 0, 5);
            // This Border is the returned root, and its yellow background frames the whole card.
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
            text.FontSize = FontSize - 2;
            text.HorizontalAlignment = HorizontalAlignment.Left;

            // Both columns use the default star width; column 0 is later capped at 290 to match
            // the combo box's MaxWidth.
            Grid grid1 = new Grid();
            grid1.Margin = new Thickness(0, 0, 0, 0);
            grid1.ColumnDefinitions.Add(new ColumnDefinition());
            grid1.ColumnDefinitions.Add(new ColumnDefinition());
            grid1.Height = 40;
            grid1.Width = 440;


            TextBlock urlTextBlock = new TextBlock();
            urlTextBlock.Foreground = new SolidColorBrush(Colors.White);
            urlTextBlock.FontSize = FontSize;
            urlTextBlock.TextTrimming = TextTrimming.CharacterEllipsis;
            urlTextBlock.MaxWidth = 250;
            urlTextBlock.ToolTip = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString();
            urlTextBlock.VerticalAlignment = VerticalAlignment.Bottom;
            urlTextBlock.Padding = new Thickness(0, 0, 0, 0);
            urlTextBlock.Margin = new Thickness(0, 0, 15, 5);
            urlTextBlock.HorizontalAlignment = HorizontalAlignment.Right;
            Hyperlink hyperlink = new Hyperlink();
            hyperlink.Inlines.Add(new Run { Text = "WHY_DID_I_RECEIVE_THIS_MESSAGE".GetLocalizedString() });
            hyperlink.Foreground = new SolidColorBrush(Colors.White);
            hyperlink.Click += Hyperlink_Click;

            urlTextBlock.Inlines.Add(hyperlink);


            // A snapshot of the other records, used as the combo box items and for the count shown
            // in the summary.
            List<PasswordRecord> items = anotherRecords.ToList();
            // The selected item is a localized summary built with the record count, so 3 other
            // records pass "3" as the argument; it is not a PasswordRecord, so Action ignores it.
            CustomBorderComboBox customBorderComboBox = new CustomBorderComboBox()
            {
                MaxWidth = 290,
                Height = 20,
                Margin = new Thickness(15, 0, 0, 5),
                HorizontalAlignment = HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Bottom,
                VerticalAlignment = VerticalAlignment.Bottom,
                MaxLength = Convert.ToInt32(50),
                Watermark = "Water",
                FontSize = 12,
                Background = Brushes.Transparent,
                IsEditable = true,
                Foreground = Brushes.Black,
                Name = "CustomBorderComboBox",
                SelectedItem = "OTHER_ITEMS".GetLocalizedStringWithArg(items.Count.ToString())
            };
            customBorderComboBox.IsEditable = false;
            customBorderComboBox.ItemsSource = items;
            customBorderComboBox.SelectedItem = "OTHER_ITEMS".GetLocalizedStringWithArg(items.Count.ToString());
            // Allows 8 units per character of the summary text, so a 14-character summary gives a
            // MinWidth of 112.
            customBorderComboBox.MinWidth = customBorderComboBox.SelectedItem.ToString().Length * 8;
            customBorderComboBox.ItemTemplate = (DataTemplate)Application.Current.Resources["ReusedProblemCustomComboBoxItemTemplate"];
            // Every selection change forwards the selected item to Action, so picking a record
            // opens it.
            customBorderComboBox.SelectionChanged += delegate (object x)
            {
                Action(customBorderComboBox.SelectedItem);
            };
            customBorderComboBox.Reveal.PreviewMouseUp += Reveal_PreviewMouseUp;



            Grid.SetColumn(customBorderComboBox, 0);
            Grid.SetColumn(urlTextBlock, 1);
            grid1.ColumnDefinitions[0].MaxWidth = 290;
            grid1.Children.Add(customBorderComboBox);
            grid1.Children.Add(urlTextBlock);


            grid.Children.Add(title);
            grid.Children.Add(text);
            grid.Children.Add(grid1);
            _.Margin = new Thickness(0, 10, 0, 0);
            _.Child = grid;
            return _;
        }

        /// <summary>
        /// Records this problem and every involved UUID before navigating; with two other records
        /// the list is other1, other2, then this record.
        /// </summary>
        private void Reveal_PreviewMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            problemForShow = this;
            anotherRecordsForShow = anotherRecords.Select(i => i.record.RecordUUID).ToList();
            anotherRecordsForShow.Add(thisRecord.record.RecordUUID);
            externalNavigationService.Navigate<ViewModels.SelectedProblemsViewModel>(ProblemType.RevealAll);
        }


        /// <summary>
        /// Opens the help page's reused-password section, inserting the locale segment from
        /// UriHelper into the path; there is no await despite the async modifier.
        /// </summary>
        private async void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            Win7Hepler.LaunhcUriFromHelper(new System.Uri($"https://www.zalsator.com/passwarden" +
                $"{UriHelper.GetLocaleForUrl()}features/security-dashboard#reused"));
        }
    }
}
