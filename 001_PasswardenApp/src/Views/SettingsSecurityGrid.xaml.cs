/*
 * Lets the user pick a repeat period with two combo boxes built in code and placed in stackPanel
 * and stackPanel2. The first box sets a frequency, and the second sets an every count whose
 * choices depend on that frequency. The whole state is two indexes: frequencySelectedIndex into
 * frequencyCollection, and everySelectedIndex into the chosen frequency's everyCollection, where
 * -1 hides the every box. LoadSettings reads them from the view model before the boxes are set up.
 * The selection handlers update them, Grid_Loaded reapplies them, and Grid_Unloaded saves them
 * through SavePeriod on a background task.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.Controls;
using Passwarden.App.Helpers;
using Passwarden.App.ViewModels;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WinForm = System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace Passwarden.App.Views
{
    /// <summary>
    /// Interakční logika pro SettingsSecurityGrid.xaml
    /// </summary>
    public partial class SettingsSecurityGrid : Grid
    {
        SettingsViewModel viewModel;
        CustomComboBox frequencyComboBox, everyComboBox;
        private int frequencySelectedIndex, everySelectedIndex;
        public ObservableCollection<Frequency> frequencyCollection = new ObservableCollection<Frequency>();

        public SettingsSecurityGrid()
        {
            this.InitializeComponent();
            viewModel = this.DataContext as SettingsViewModel;
            // This must run before the combo boxes are configured, because the selection below
            // indexes the collections with the loaded values. It needs only viewModel, not
            // frequencyCollection.
            LoadSettings();

            // The first argument is how many every values a frequency offers, and the second is
            // its position. Daily offers 1 to 30, Weekly 1 to 4, Monthly 1 to 12, Yearly 1 to 10,
            // and Never an empty list.
            frequencyCollection.Add(new Frequency(0, 0) { Name = StringExtensions.GetLocalizedString("NEVER") });
            frequencyCollection.Add(new Frequency(30, 1) { Name = StringExtensions.GetLocalizedString("DAILY") });
            frequencyCollection.Add(new Frequency(4, 2) { Name = StringExtensions.GetLocalizedString("WEEKLY") });
            frequencyCollection.Add(new Frequency(12, 3) { Name = StringExtensions.GetLocalizedString("MONTHLY") });
            frequencyCollection.Add(new Frequency(10, 4) { Name = StringExtensions.GetLocalizedString("YEARLY") });

            frequencyComboBox = new CustomComboBox
            {
                MinWidth = 120,
                Width = 120,
                MaxWidth = 120,
                Height = 30,
                Margin = new Thickness(12, 0, 0, 12),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                MaxLength = Convert.ToInt32(40),
                Watermark = "Water",
                FontSize = 12,
                Background = System.Windows.Media.Brushes.Transparent,
                Name = "CustomBox"
            };
            everyComboBox = new CustomComboBox
            {
                MinWidth = 60,
                Width = 60,
                MaxWidth = 60,
                Height = 30,
                Margin = new Thickness(12, 0, 0, 12),
                HorizontalAlignment = System.Windows.HorizontalAlignment.Left,
                VerticalContentAlignment = VerticalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center,
                MaxLength = Convert.ToInt32(40),
                Watermark = "Water",
                FontSize = 12,
                Background = System.Windows.Media.Brushes.Transparent,
                Name = "CustomBox2"
            };
            // SetResourceReference keeps the foreground tied to the DarkBlueToWhite resource, so
            // later changes to that resource are followed.
            everyComboBox.SetResourceReference(Control.ForegroundProperty, "DarkBlueToWhite");
            everyComboBox.OptionsListView.Width = 50;
            everyComboBox.IsEditable = false;
            frequencyComboBox.SetResourceReference(Control.ForegroundProperty, "DarkBlueToWhite");
            frequencyComboBox.IsEditable = false;
            frequencyComboBox.DisplayMemberPath = "Name";
            frequencyComboBox.ItemsSource = frequencyCollection;
            frequencyComboBox.SelectedItem = frequencyCollection[frequencySelectedIndex];
            frequencyComboBox.ItemTemplate = (DataTemplate)System.Windows.Application.Current.Resources["PeriodCustomComboBoxItemTemplate"];
            // CustomComboBox raises SelectionChanged with one argument, so both handlers read
            // SelectedItem from the box itself.
            frequencyComboBox.SelectionChanged += (x) =>
            {
                this.PeriodChanged(frequencyComboBox.SelectedItem);
            };
            everyComboBox.SelectionChanged += (x) =>
            {
                this.EveryChanged(everyComboBox.SelectedItem);
            };
            stackPanel.Children.Add(frequencyComboBox);
            stackPanel2.Children.Add(everyComboBox);

            // An everySelectedIndex of -1 hides the every box. Otherwise the box lists the
            // selected frequency's values and shows the saved one; for example, frequency 1 with
            // every index 4 selects 5 from Daily's 1 to 30.
            if (this.everySelectedIndex == -1)
            {
                stackPanel2.Visibility = Visibility.Hidden;
            }
            else
            {
                stackPanel2.Visibility = Visibility.Visible;
                everyComboBox.ItemsSource = frequencyCollection[frequencySelectedIndex].everyCollection;
                everyComboBox.SelectedItem = frequencyCollection[frequencySelectedIndex].everyCollection[everySelectedIndex];
            }

        }
        /// <summary>
        /// Parses the view model's period string as every%frequency, so "4%1" gives
        /// everySelectedIndex 4 and frequencySelectedIndex 1. A non-numeric part falls back to -1
        /// or 0. Any exception, such as a string without '%', resets both. The values are not
        /// range-checked, so they must fit the collections they index.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                string[] values = viewModel.GetPeriod().Split('%');
                if (!Int32.TryParse(values[0], out this.everySelectedIndex))
                    this.everySelectedIndex = -1;
                if (!Int32.TryParse(values[1], out this.frequencySelectedIndex))
                    this.frequencySelectedIndex = 0;
            }
            catch (Exception)
            {
                this.frequencySelectedIndex = 0;
                this.everySelectedIndex = -1;
            }
        }
        /// <summary>
        /// Describes one frequency choice. Name is the shown text, with change notification from
        /// ViewModelBase, and everyCollection holds the values 1 to count that the every box
        /// offers.
        /// </summary>
        public class Frequency : ViewModelBase
        {
            public int index;
            public List<int> everyCollection = new List<int>();

            public Frequency(int count, int index)
            {
                for (int i = 1; i <= count; i++)
                {
                    everyCollection.Add(i);
                }
                this.index = index;
            }
            private string name;
            public string Name
            {
                get { return this.name; }
                set { this.Set(ref this.name, value); }
            }
        }
        /// <summary>
        /// A reselect of the current frequency is ignored. Any frequency but the first shows the
        /// every box with cur's list and selects its first value, so everySelectedIndex becomes 0.
        /// The first entry hides the box and sets -1. For example, Weekly to Monthly offers 1 to 12
        /// with 1 chosen.
        /// </summary>
        private void PeriodChanged(object item)
        {
            var cur = item as Frequency;
            var newIndex = frequencyCollection.IndexOf(cur);
            if (newIndex == frequencySelectedIndex)
                return;
            if (cur != null)
            {
                if (newIndex != 0)
                {
                    stackPanel2.Visibility = Visibility.Visible;
                    everyComboBox.ItemsSource = cur.everyCollection;
                    everyComboBox.SelectedItem = cur.everyCollection[0];
                    this.everySelectedIndex = 0;
                }
                else
                {
                    stackPanel2.Visibility = Visibility.Hidden;
                    this.everySelectedIndex = -1;
                }
                this.frequencySelectedIndex = newIndex;
            }
        }
        private void EveryChanged(object item)
        {
            // The every list holds values starting at 1, so the stored index is the value minus
            // one; choosing 5 stores 4.
            var newItem = ((int)item) - 1;
            if (newItem == this.everySelectedIndex)
                return;
            this.everySelectedIndex = newItem;
        }

        /// <summary>
        /// This runs each time the grid loads and reapplies the display settings and the selection
        /// from the stored indexes, so a grid shown again matches the fields.
        /// </summary>
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {

            this.frequencyComboBox.DisplayMemberPath = "Name";
            this.frequencyComboBox.ItemTemplate = (DataTemplate)System.Windows.Application.Current.Resources["PeriodCustomComboBoxItemTemplate"];
            this.frequencyComboBox.SelectedItem = this.frequencyCollection[this.frequencySelectedIndex];
            if (everySelectedIndex == -1)
            {
                stackPanel2.Visibility = Visibility.Hidden;
            }
            else
            {
                stackPanel2.Visibility = Visibility.Visible;
                everyComboBox.ItemsSource = frequencyCollection[frequencySelectedIndex].everyCollection;
                everyComboBox.SelectedItem = frequencyCollection[frequencySelectedIndex].everyCollection[everySelectedIndex];
            }

        }

        private void Grid_Unloaded(object sender, RoutedEventArgs e)
        {
            
            // Saving runs on a thread-pool task that is not awaited, and it reads both fields when
            // it runs. SavePeriod takes the every index first and the frequency index second.
            Task.Run(() =>
            {
                this.viewModel.SavePeriod(this.everySelectedIndex, this.frequencySelectedIndex);
            });
        }
    }
}
