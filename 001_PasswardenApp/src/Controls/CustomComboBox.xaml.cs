using GalaSoft.MvvmLight.Ioc;
using Passwarden.App.AppServices;
using Passwarden.App.Helpers;
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
namespace Passwarden.App.Controls
{
    /// <summary>
    /// Interaction logic for CustomComboBox.xaml
    /// </summary>
    public partial class CustomComboBox : UserControl
    {
        // Using a DependencyProperty as the backing store for SelectedText.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedTextProperty =
         DependencyProperty.Register("SelectedText", typeof(string), typeof(CustomComboBox),
             new FrameworkPropertyMetadata(string.Empty,
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
         OnSelectedTextChanged));

        // Using a DependencyProperty as the backing store for SelectedItem.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedItemProperty =
         DependencyProperty.Register("SelectedItem", typeof(object), typeof(CustomComboBox),
             new FrameworkPropertyMetadata(null,
                 FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
         OnSelectedItemChanged));

        // Using a DependencyProperty as the backing store for SelectedChangedCommand.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedChangedCommandProperty =
            DependencyProperty.Register("SelectedChangedCommand", typeof(ICommand), typeof(CustomComboBox), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for SelectedChangedCommandParameter.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty SelectedChangedCommandParameterProperty =
            DependencyProperty.Register("SelectedChangedCommandParameter", typeof(object), typeof(CustomComboBox), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for DisplayMemberPath.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty DisplayMemberPathProperty =
            DependencyProperty.Register("DisplayMemberPath", typeof(string), typeof(CustomComboBox), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for IsSelectedLocalicationKey.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsSelectedLocalicationKeyProperty =
            DependencyProperty.Register("IsSelectedLocalicationKey", typeof(bool), typeof(CustomComboBox), new PropertyMetadata(false));

        // Using a DependencyProperty as the backing store for Watermark.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty WatermarkProperty =
            DependencyProperty.Register("Watermark", typeof(string), typeof(CustomComboBox), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for MaxLength.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty MaxLengthProperty =
            DependencyProperty.Register("MaxLength", typeof(int), typeof(CustomComboBox), new PropertyMetadata(0));

        // Using a DependencyProperty as the backing store for ItemsSource.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register("ItemsSource", typeof(IEnumerable), typeof(CustomComboBox), new PropertyMetadata(null));

        // Using a DependencyProperty as the backing store for ItemTemplate.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register("ItemTemplate", typeof(DataTemplate), typeof(CustomComboBox), new PropertyMetadata(null));

        /// <summary>
        /// Resolved once per type in the static constructor, so every instance shares the same
        /// interceptor; Loaded skips wiring while its Locked flag is true.
        /// </summary>
        private static readonly OSActionInterceptor oSActionInterceptor;

        private bool isLoaded;
        private bool isSelectedReseting;

        public event Action<object> SelectionChanged;

        public event Action<string> SelectedTextChanged;

        public string SelectedText
        {
            get { return (string)GetValue(SelectedTextProperty); }
            set { SetValue(SelectedTextProperty, value); }
        }

        private static void OnSelectedTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CustomComboBox instance)
            {
                // Fires for every change, including typing in the box, since the TextBox binding
                // updates on each keystroke.
                instance.SelectedTextChanged?.Invoke(instance.SelectedText);
            }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is CustomComboBox instance)
            {
                // A reset consumes the flag on the first change it sees, so only one change is
                // suppressed per call to ResetSelectedItem.
                if (instance.isSelectedReseting)
                {
                    instance.isSelectedReseting = false;
                    return;
                }

                // The command runs before the event and before the text is refreshed, so handlers
                // read the new SelectedItem but SelectedText still holds the previous entry's
                // text.
                instance.SelectedChangedCommand?.Execute(instance.SelectedChangedCommandParameter);
                instance.SelectionChanged?.Invoke(instance.SelectedItem);
                instance.PutSelectionToInput();
            }
        }

        public ICommand SelectedChangedCommand
        {
            get { return (ICommand)GetValue(SelectedChangedCommandProperty); }
            set { SetValue(SelectedChangedCommandProperty, value); }
        }

        public object SelectedChangedCommandParameter
        {
            get { return GetValue(SelectedChangedCommandParameterProperty); }
            set { SetValue(SelectedChangedCommandParameterProperty, value); }
        }

        public string DisplayMemberPath
        {
            get { return (string)GetValue(DisplayMemberPathProperty); }
            set { SetValue(DisplayMemberPathProperty, value); }
        }

        public bool IsSelectedLocalicationKey
        {
            get { return (bool)GetValue(IsSelectedLocalicationKeyProperty); }
            set { SetValue(IsSelectedLocalicationKeyProperty, value); }
        }

        public string Watermark
        {
            get { return (string)GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }

        public int MaxLength
        {
            get { return (int)GetValue(MaxLengthProperty); }
            set { SetValue(MaxLengthProperty, value); }
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public DataTemplate ItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemTemplateProperty); }
            set { SetValue(ItemTemplateProperty, value); }
        }

        // Using a DependencyProperty as the backing store for IsEditable.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty IsEditableProperty =
            DependencyProperty.Register("IsEditable", typeof(bool), typeof(CustomComboBox), new PropertyMetadata(false));

        public bool IsEditable
        {
            get { return (bool)GetValue(IsEditableProperty); }
            set { SetValue(IsEditableProperty, value); }
        }

        static CustomComboBox()
        {
            // Resolved from the MVVM Light container when the type is first used, so
            // OSActionInterceptor must be registered before any CustomComboBox is created.
            oSActionInterceptor = SimpleIoc.Default.GetInstance<OSActionInterceptor>();
        }

        public CustomComboBox()
        {
            InitializeComponent();
        }

        private void SelectedItemButton_Click(object sender, RoutedEventArgs e)
        {
            // Shared by the TextBox's button and the overlay button; either one opens the list.
            ItemsPopup.IsOpen = true;
        }

        /// <summary>
        /// Both left and right button release close the popup, after the ListView has already
        /// pushed its choice into SelectedItem through the two-way binding.
        /// </summary>
        private void ListView_MouseButtonUp(object sender, MouseButtonEventArgs e)
        {
            ItemsPopup.IsOpen = false;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The isLoaded guard keeps handlers from being attached twice when Loaded fires again
            // without an Unloaded in between. If the interceptor is locked, nothing is wired and
            // isLoaded stays false, so a later Loaded can still wire it.
            if (isLoaded == false && oSActionInterceptor.Locked == false)
            {
                (MahApps.Metro.Controls.TextBoxHelper.GetButtonContent(SelectedItemInput) as Button).Click += SelectedItemButton_Click;

                SelectedItemButton.Click += SelectedItemButton_Click;
                OptionsListView.MouseLeftButtonUp += ListView_MouseButtonUp;
                OptionsListView.MouseRightButtonUp += ListView_MouseButtonUp;

                // The default template is applied only when neither a binding nor a local value
                // supplies one, so a caller's template is never overwritten.
                if (BindingOperations.GetBindingExpression(this, ItemTemplateProperty) == null && ItemTemplate == null)
                {
                    this.ItemTemplate = (DataTemplate)Application.Current.Resources["DefaultCustomComboBoxItemTemplate"];
                }

                isLoaded = true;
            }
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (isLoaded == true)
            {
                // Cleared first so that Loaded will wire the handlers again when the control
                // returns to the tree.
                isLoaded = false;

                (MahApps.Metro.Controls.TextBoxHelper.GetButtonContent(SelectedItemInput) as Button).Click -= SelectedItemButton_Click;

                SelectedItemButton.Click -= SelectedItemButton_Click;
                OptionsListView.MouseLeftButtonUp -= ListView_MouseButtonUp;
                OptionsListView.MouseRightButtonUp -= ListView_MouseButtonUp;

                // Clearing the default template on unload means that on the next load the default is
                // picked up again; a caller's template or a binding is left in place.
                if (BindingOperations.GetBindingExpression(this, ItemTemplateProperty) == null && ReferenceEquals(this.ItemTemplate, Application.Current.Resources["DefaultCustomComboBoxItemTemplate"]))
                {
                    this.ItemTemplate = null;
                }
            }
        }

        private void PutSelectionToInput()
        {
            try
            {
                if (this.SelectedItem == null)
                {
                    // No selection shows an empty box rather than a null text.
                    this.SelectedText = string.Empty;
                }
                else if (!string.IsNullOrEmpty(this.DisplayMemberPath))
                {
                    // DisplayMemberPath is looked up as a single public property name on the
                    // item's runtime type, not as a binding path; "Name" works, "Owner.Name" finds
                    // no property and yields null.
                    string p = this.SelectedItem.GetType()?.GetProperty(this.DisplayMemberPath)?.GetValue(this.SelectedItem)?.ToString();

                    // A missing property or a null value falls back to the item's own ToString.
                    if (p == null)
                    {
                        this.SelectedText = this.SelectedItem.ToString();
                    }
                    else
                    {
                        // Only text read through DisplayMemberPath is treated as a localisation
                        // key; the ToString fallbacks are shown as they are.
                        this.SelectedText = this.IsSelectedLocalicationKey ? p.GetLocalizedString() : p;
                    }
                }
                else
                {
                    this.SelectedText = this.SelectedItem.ToString();
                }
            }
            catch
            {
                // On any failure the text becomes the item itself when it is a string, otherwise
                // null.
                this.SelectedText = this.SelectedItem as string;
            }
        }

        public void ResetSelectedItem()
        {
            // Set before clearing so OnSelectedItemChanged swallows this one change: no command,
            // no SelectionChanged event and no text update. If SelectedItem is already null, no
            // change fires, so the flag is not set.
            isSelectedReseting = this.SelectedItem != null;
            this.SelectedItem = null;
        }
    }
}
