using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using Passwarden.App.Controls;
using Passwarden.App.Converters;
using Passwarden.App.Helpers.DashBoard;
using RpcClientExtended.DataObjects;
using Frequency = Passwarden.App.Views.SettingsSecurityGrid.Frequency;

namespace Passwarden.App.Helpers
{
    /// <summary>
    /// Builds the rows of a record grid, one method per kind of field: a label (the component's
    /// localization key) above the control. Edit controls write what the user enters back into
    /// the component's Value. The tags input and the password period boxes of the grid built last
    /// stay in the statics, where PayloadGenerator reads them when the record is saved.
    /// </summary>
    public class RecordGridComponents
    {
        public static TagsDropOutControl TagInput;
        public static CustomComboBox frequencyComboBox, everyComboBox;

        /// <summary>
        /// Title of a record saved without one: the name of its kind, as the importers set it.
        /// </summary>
        public static string FillTitle(RecordInnerType innerType)
        {
            return new RecordInnerTypeToTextIcon().Convert(innerType, typeof(string), null, null) as string;
        }

        public void CreateProblemView(Panel panel, FrameworkElement problemView)
        {
            panel.Children.Add(problemView);
        }

        public void CreateTextViewComponent(Panel panel, RecordComponent component, bool canCopy)
        {
            AddView(panel, component,
                component.RecordOptions?.FirstOrDefault(i => i.Value == Text(component))?.LocalizationKey.GetLocalizedString() ?? Text(component), canCopy);
        }

        public void CreateDateViewComponent(Panel panel, RecordComponent component, bool canCopy)
        {
            AddView(panel, component, ToDate(component.Value)?.ToShortDateString() ?? Text(component), canCopy);
        }

        public void CreateUrlViewComponent(Panel panel, RecordComponent component, bool canCopy)
        {
            var url = Text(component);
            var link = new Hyperlink(new Run(url));
            link.Click += (s, e) =>
            {
                try
                {
                    var uri = url.ToLower().StartsWith("https://") || url.ToLower().StartsWith("http://") ? url : "https://" + url;
                    Win7Hepler.LaunhcUriFromHelper(new Uri(uri));
                }
                catch
                {
                }
            };
            AddRow(panel, component.LocalizationKey, new TextBlock(link), canCopy ? CopyButton(url) : null);
        }

        public void CreateHiddenViewComponent(Panel panel, RecordComponent component, bool canCopy)
        {
            AddSecret(panel, component, new string('•', 8), canCopy);
        }

        /// <summary>
        /// Shows only the last four characters, as on a card number.
        /// </summary>
        public void CreateSemiHiddenViewComponent(Panel panel, RecordComponent component, bool canCopy)
        {
            AddSecret(panel, component, "•••• " + Text(component).Substring(Math.Max(0, Text(component).Length - 4)), canCopy);
        }

        /// <summary>
        /// The date the password expires by its own period or the one in the settings; nothing
        /// when it never does.
        /// </summary>
        public void CreateViewExpirationDateForPassword(Panel panel, PasswordRecord record)
        {
            var end = DashBoardService.GetDashBoard().PasswordEnd(record.settings);
            if (end != null)
            {
                AddRow(panel, "EXPIRATION_DATE", new TextBlock { Text = end.Value.ToLocalTime().ToShortDateString() });
            }
        }

        /// <summary>
        /// The password's own change period; the dashboard has shifted Every to count from 0.
        /// </summary>
        public void CreateViewPeriodForPassword(Panel panel, PasswordRecord record)
        {
            var frequency = Frequencies().FirstOrDefault(i => i.index == (record.settings?.Frequency ?? 5)) ?? Frequencies()[0];
            AddRow(panel, "PASSWORD_CHANGE_PERIOD", new TextBlock
            {
                Text = frequency.index == 5 ? frequency.Name : $"{frequency.Name}: {record.settings.Every + 1}"
            });
        }

        public void CreateViewTagComboBoxComponent(Panel panel, RecordType recordType)
        {
            AddTags(panel, recordType, false);
        }

        public void CreateTagComboBoxComponent(Panel panel, RecordType recordType)
        {
            AddTags(panel, recordType, true);
        }

        public void CreateTextComponent(Panel panel, RecordComponent component)
        {
            AddRow(panel, component.LocalizationKey, Input(component));
        }

        public void CreateWrapTextComponent(Panel panel, RecordComponent component)
        {
            var input = Input(component);
            input.AcceptsReturn = true;
            input.TextWrapping = TextWrapping.Wrap;
            AddRow(panel, component.LocalizationKey, input);
        }

        public void CreateNumberTextComponent(Panel panel, RecordComponent component)
        {
            var input = Input(component);
            input.PreviewTextInput += (s, e) => e.Handled = !e.Text.All(char.IsDigit);
            AddRow(panel, component.LocalizationKey, input);
        }

        public void CreatePasswordComponent(Panel panel, RecordComponent component, bool canGenerate)
        {
            var input = new PasswordBox { Password = Text(component), MaxLength = (int)component.Length };
            input.PasswordChanged += (s, e) => component.Value = input.Password;
            var generate = new Button { Content = "GENERATE".GetLocalizedString() };
            generate.Click += (s, e) => input.Password = PasswordGenerator.GenerateNew(true, true, true, 16);
            AddRow(panel, component.LocalizationKey, input, canGenerate ? generate : null);
        }

        /// <summary>
        /// The password's own change period: a frequency, and how many of its units (Every, from
        /// 1). Index 5 is none of its own, so the period in the settings applies.
        /// </summary>
        public void CreatePasswordPeriodComponent(Panel panel, RecordComponent component, SettingsExpires settings)
        {
            var frequencies = Frequencies();
            var frequency = frequencies.FirstOrDefault(i => i.index == settings?.Frequency) ?? frequencies[0];
            frequencyComboBox = new CustomComboBox { IsEditable = false, DisplayMemberPath = "Name", ItemsSource = frequencies, SelectedItem = frequency };
            frequencyComboBox.ItemTemplate = (DataTemplate)Application.Current.Resources["PeriodCustomComboBoxItemTemplate"];
            everyComboBox = new CustomComboBox { IsEditable = false };
            SetEvery(frequency, settings?.Every);
            frequencyComboBox.SelectionChanged += item => SetEvery((Frequency)item, null);
            AddRow(panel, "PASSWORD_CHANGE_PERIOD", new StackPanel { Orientation = Orientation.Horizontal, Children = { frequencyComboBox, everyComboBox } });
        }

        public void CreateComboBoxComponent(Panel panel, RecordComponent component)
        {
            var input = new ComboBox { SelectedValuePath = "Tag" };
            foreach (var option in component.RecordOptions ?? new RecordOption[0])
            {
                input.Items.Add(new ComboBoxItem { Content = option.LocalizationKey.GetLocalizedString(), Tag = option.Value });
            }
            input.SelectedValue = Text(component);
            input.SelectionChanged += (s, e) => component.Value = input.SelectedValue;
            AddRow(panel, component.LocalizationKey, input);
        }

        /// <summary>
        /// Dates are kept as Unix seconds, as the importers write them.
        /// </summary>
        public void CreateDatePickerComponent(Panel panel, RecordComponent component)
        {
            var input = new DatePicker { SelectedDate = ToDate(component.Value) };
            input.SelectedDateChanged += (s, e) => component.Value = input.SelectedDate == null ? ""
                : UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(input.SelectedDate.Value).ToString();
            AddRow(panel, component.LocalizationKey, input);
        }

        private static List<Frequency> Frequencies()
        {
            return new List<Frequency>
            {
                new Frequency(0, 5) { Name = "AS_IN_SETTINGS".GetLocalizedString() },
                new Frequency(30, 1) { Name = "DAILY".GetLocalizedString() },
                new Frequency(4, 2) { Name = "WEEKLY".GetLocalizedString() },
                new Frequency(12, 3) { Name = "MONTHLY".GetLocalizedString() },
                new Frequency(10, 4) { Name = "YEARLY".GetLocalizedString() },
            };
        }

        private static void SetEvery(Frequency frequency, int? every)
        {
            everyComboBox.ItemsSource = frequency.everyCollection;
            everyComboBox.SelectedItem = frequency.everyCollection.Cast<object>().FirstOrDefault(i => (int)i == every)
                ?? frequency.everyCollection.Cast<object>().FirstOrDefault();
            everyComboBox.Visibility = frequency.everyCollection.Count == 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        private static void AddTags(Panel panel, RecordType recordType, bool editable)
        {
            TagInput = new TagsDropOutControl { Payload = recordType.Payload, uuid = recordType.RpcRecord?.VaultUUID, recordType = recordType, IsEnabled = editable };
            AddRow(panel, "TAGS", TagInput);
        }

        private static void AddSecret(Panel panel, RecordComponent component, string masked, bool canCopy)
        {
            var value = new TextBlock { Text = masked };
            var show = new ToggleButton { Content = "SHOW".GetLocalizedString() };
            show.Checked += (s, e) => value.Text = Text(component);
            show.Unchecked += (s, e) => value.Text = masked;
            AddRow(panel, component.LocalizationKey, value, show, canCopy ? CopyButton(Text(component)) : null);
        }

        private static void AddView(Panel panel, RecordComponent component, string text, bool canCopy)
        {
            AddRow(panel, component.LocalizationKey, new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }, canCopy ? CopyButton(text) : null);
        }

        private static TextBox Input(RecordComponent component)
        {
            var input = new TextBox { MaxLength = (int)component.Length };
            input.SetBinding(TextBox.TextProperty, new Binding(nameof(RecordComponent.Value)) { Source = component, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
            return input;
        }

        private static Button CopyButton(string text)
        {
            var copy = new Button { Content = "COPY".GetLocalizedString() };
            copy.Click += (s, e) => Clipboard.SetText(text);
            return copy;
        }

        /// <summary>
        /// The label above, and the control with its buttons (those not null) on its right.
        /// </summary>
        private static void AddRow(Panel panel, string labelKey, UIElement content, params UIElement[] buttons)
        {
            var row = new DockPanel();
            foreach (var button in buttons.Where(i => i != null))
            {
                DockPanel.SetDock(button, Dock.Right);
                row.Children.Add(button);
            }
            row.Children.Add(content);
            panel.Children.Add(new TextBlock { Text = labelKey.GetLocalizedString() });
            panel.Children.Add(row);
        }

        private static string Text(RecordComponent component)
        {
            return component.Value?.ToString() ?? "";
        }

        private static DateTime? ToDate(object value)
        {
            return double.TryParse(value as string, out var unix) ? UITypesSerializer.UnixTimeStampToDateTime(unix) : (DateTime?)null;
        }
    }
}
