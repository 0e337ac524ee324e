using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Passwarden.App.Controls
{
    /// <summary>
    /// The notifications list beside the frame of the selected entry, with the read-all and
    /// delete-all buttons (BorderButtons). InternalLoaded is raised each time the view is loaded.
    /// </summary>
    public partial class InternalNavigationNotificationsView : UserControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(InternalNavigationNotificationsView), new PropertyMetadata(null));
        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        /// <summary>
        /// May hold an entry that is not in the list (the empty-list placeholder); the list then
        /// shows no selection while the frame shows that entry.
        /// </summary>
        public static readonly DependencyProperty SelectedItemProperty = DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(InternalNavigationNotificationsView), new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedItemChanged));
        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public event Action InternalLoaded;

        public InternalNavigationNotificationsView()
        {
            InitializeComponent();
        }

        private static void OnSelectedItemChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var view = (InternalNavigationNotificationsView)d;
            if (view.ItemsList.Items.Contains(e.NewValue))
            {
                view.ItemsList.SelectedItem = e.NewValue;
            }
        }

        private void ItemsList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ItemsList.SelectedItem != null)
            {
                SelectedItem = ItemsList.SelectedItem;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            InternalLoaded?.Invoke();
        }
    }
}
