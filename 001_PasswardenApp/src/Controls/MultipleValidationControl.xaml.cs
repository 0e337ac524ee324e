/*
 * Combines the validation states of a bound set of MultipleValidationField items into one
 * IsAllValid flag. Assigning ValidationRules hooks each item's AfterValidationCallback to
 * OnRuleValidated. Whenever any rule then reports back, every rule is rescanned, so the flag is
 * recomputed only after a rule runs and not when the collection is assigned. The control also
 * passes mouse-wheel scrolling from its list up to the list's parent.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Passwarden.App.Models;

namespace Passwarden.App.Controls
{
    public partial class MultipleValidationControl : UserControl
    {
        /// <summary>
        /// Defaults to null, and every change is routed through OnValidationRulesChanged, which
        /// rewires the per-item callbacks.
        /// </summary>
        public static readonly DependencyProperty ValidationRulesProperty = DependencyProperty.Register("ValidationRules", typeof(IEnumerable<MultipleValidationField>), typeof(MultipleValidationControl), new PropertyMetadata(null, OnValidationRulesChanged));
        /// <summary>
        /// Binds two-way by default, so a bound view-model property receives the combined result
        /// without extra setup. It starts as false.
        /// </summary>
        public static readonly DependencyProperty IsAllValidProperty = DependencyProperty.Register("IsAllValid", typeof(bool), typeof(MultipleValidationControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public IEnumerable<MultipleValidationField> ValidationRules
        {
            get { return (IEnumerable<MultipleValidationField>)GetValue(ValidationRulesProperty); }
            set { SetValue(ValidationRulesProperty, value); }
        }

        private static void OnValidationRulesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // When the new collection is non-null, each of its items is subscribed. When the
            // property is cleared to null, the items of the previous collection are unsubscribed
            // instead, so they stop calling back into this control.
            if (d is MultipleValidationControl cur)
            {
                if (cur.ValidationRules != null)
                    foreach (var item in cur.ValidationRules)
                    {
                        item.AfterValidationCallback += cur.OnRuleValidated;
                    }
                else
                    foreach (var item in e.OldValue as IEnumerable<MultipleValidationField>)
                    {
                        item.AfterValidationCallback -= cur.OnRuleValidated;
                    }

            }

        }

        /// <summary>
        /// The rule that fired is ignored and all rules are rescanned. The first status other than
        /// Valid sets false and stops the loop, an empty collection gives true, and a null
        /// collection gives false. For example, with three rules where only the second is not
        /// Valid, the result is false and the third is never checked.
        /// </summary>
        private void OnRuleValidated(MultipleValidationField obj)
        {
            if (ValidationRules != null)
            {
                foreach (var rule in ValidationRules)
                {
                    if (rule.ValidationStatus != ValidationStatus.Valid)
                    {
                        IsAllValid = false;
                        return;
                    }
                }
                IsAllValid = true;
            }
            else
            {
                IsAllValid = false;
            }
        }

        public bool IsAllValid
        {
            get { return (bool)GetValue(IsAllValidProperty); }
            set { SetValue(IsAllValidProperty, value); }
        }

        public MultipleValidationControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Marks the wheel event on the list as handled and raises a copy with the same device,
        /// timestamp and delta on the list's parent, so scrolling continues from there instead of
        /// stopping at the list. The sender must be a Control whose Parent is a UIElement.
        /// </summary>
        private void ListView_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!e.Handled)
            {
                e.Handled = true;
                var eventArg = new MouseWheelEventArgs(e.MouseDevice, e.Timestamp, e.Delta);
                eventArg.RoutedEvent = MouseWheelEvent;
                eventArg.Source = sender;
                var parent = ((Control)sender).Parent as UIElement;
                parent.RaiseEvent(eventArg);
            }
        }
    }
}
