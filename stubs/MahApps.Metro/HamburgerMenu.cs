// Stand-in for the MahApps.Metro hamburger menu, as plain WPF: a list of items and a list of
// options beside the content. A click on an entry selects it, clears the other list's selection
// and runs ItemCommand or OptionsItemCommand.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    [TemplatePart(Name = "PART_ButtonsListView", Type = typeof(ListBox))]
    [TemplatePart(Name = "PART_OptionsListView", Type = typeof(ListBox))]
    public class HamburgerMenu : ContentControl
    {
        public static readonly DependencyProperty ItemsSourceProperty = Register(nameof(ItemsSource), null);
        public static readonly DependencyProperty OptionsItemsSourceProperty = Register(nameof(OptionsItemsSource), null);
        public static readonly DependencyProperty SelectedItemProperty = Register(nameof(SelectedItem), null, twoWay: true);
        public static readonly DependencyProperty SelectedOptionsItemProperty = Register(nameof(SelectedOptionsItem), null, twoWay: true);
        public static readonly DependencyProperty SelectedIndexProperty = Register(nameof(SelectedIndex), -1, twoWay: true);
        public static readonly DependencyProperty SelectedOptionsIndexProperty = Register(nameof(SelectedOptionsIndex), -1, twoWay: true);
        public static readonly DependencyProperty ItemCommandProperty = Register(nameof(ItemCommand), null, typeof(ICommand));
        public static readonly DependencyProperty OptionsItemCommandProperty = Register(nameof(OptionsItemCommand), null, typeof(ICommand));

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        /// <summary>
        /// Only the selection binds both ways by default.
        /// </summary>
        private static DependencyProperty Register(string name, object defaultValue, Type type = null, bool twoWay = false)
        {
            return DependencyProperty.Register(name, type ?? defaultValue?.GetType() ?? typeof(object), typeof(HamburgerMenu),
                new FrameworkPropertyMetadata(defaultValue, twoWay ? FrameworkPropertyMetadataOptions.BindsTwoWayByDefault : FrameworkPropertyMetadataOptions.None));
        }

        public object ItemsSource
        {
            get { return GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object OptionsItemsSource
        {
            get { return GetValue(OptionsItemsSourceProperty); }
            set { SetValue(OptionsItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public object SelectedOptionsItem
        {
            get { return GetValue(SelectedOptionsItemProperty); }
            set { SetValue(SelectedOptionsItemProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        public int SelectedOptionsIndex
        {
            get { return (int)GetValue(SelectedOptionsIndexProperty); }
            set { SetValue(SelectedOptionsIndexProperty, value); }
        }

        public ICommand ItemCommand
        {
            get { return (ICommand)GetValue(ItemCommandProperty); }
            set { SetValue(ItemCommandProperty, value); }
        }

        public ICommand OptionsItemCommand
        {
            get { return (ICommand)GetValue(OptionsItemCommandProperty); }
            set { SetValue(OptionsItemCommandProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Attach("PART_ButtonsListView", ItemsSourceProperty, SelectedItemProperty, SelectedIndexProperty, item =>
            {
                SetCurrentValue(SelectedOptionsIndexProperty, -1);
                Execute(ItemCommand, item);
            });
            Attach("PART_OptionsListView", OptionsItemsSourceProperty, SelectedOptionsItemProperty, SelectedOptionsIndexProperty, item =>
            {
                SetCurrentValue(SelectedIndexProperty, -1);
                Execute(OptionsItemCommand, item);
            });
        }

        /// <summary>
        /// Binds the list to the menu's properties and calls clicked with the entry under a left
        /// click, even when that entry was already selected.
        /// </summary>
        private void Attach(string partName, DependencyProperty source, DependencyProperty item, DependencyProperty index, Action<object> clicked)
        {
            if (!(GetTemplateChild(partName) is ListBox list))
            {
                return;
            }

            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding { Source = this, Path = new PropertyPath(source) });
            list.SetBinding(Selector.SelectedItemProperty, new Binding { Source = this, Path = new PropertyPath(item), Mode = BindingMode.TwoWay });
            list.SetBinding(Selector.SelectedIndexProperty, new Binding { Source = this, Path = new PropertyPath(index), Mode = BindingMode.TwoWay });
            list.AddHandler(MouseLeftButtonUpEvent, new MouseButtonEventHandler((sender, e) =>
            {
                if (ItemsControl.ContainerFromElement(list, e.OriginalSource as DependencyObject) is ListBoxItem container)
                {
                    clicked(list.ItemContainerGenerator.ItemFromContainer(container));
                }
            }), true);
        }

        private static void Execute(ICommand command, object item)
        {
            if (command != null && command.CanExecute(item))
            {
                command.Execute(item);
            }
        }
    }

    public abstract class HamburgerMenuItemBase : Freezable
    {
        public static readonly DependencyProperty TagProperty =
            DependencyProperty.Register(nameof(Tag), typeof(object), typeof(HamburgerMenuItemBase));

        public object Tag
        {
            get { return GetValue(TagProperty); }
            set { SetValue(TagProperty, value); }
        }
    }

    public class HamburgerMenuItem : HamburgerMenuItemBase
    {
        protected override Freezable CreateInstanceCore()
        {
            return (Freezable)Activator.CreateInstance(GetType());
        }
    }

    public class HamburgerMenuItemCollection : FreezableCollection<HamburgerMenuItemBase>
    {
        protected override Freezable CreateInstanceCore()
        {
            return new HamburgerMenuItemCollection();
        }
    }
}
