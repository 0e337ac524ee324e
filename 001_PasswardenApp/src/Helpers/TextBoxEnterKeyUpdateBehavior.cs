/*
 * Lets a TextBox move keyboard focus to the next element in tab order when Enter is pressed. The
 * KeyDown handler is subscribed on attach and removed on detach. Moving focus away also commits
 * bindings that use the default LostFocus trigger.
 */
using System.Windows.Controls;
using System.Windows.Input;

namespace Passwarden.App.Helpers
{
    public class TextBoxEnterKeyUpdateBehavior : System.Windows.Interactivity.Behavior<TextBox>
    {
        protected override void OnAttached()
        {
            // base.OnAttached is called only when an associated TextBox exists.
            if (AssociatedObject != null)
            {
                base.OnAttached();
                AssociatedObject.KeyDown += AssociatedObject_KeyDown;
            }
        }

        protected override void OnDetaching()
        {
            if (AssociatedObject != null)
            {
                AssociatedObject.KeyDown -= AssociatedObject_KeyDown;
                base.OnDetaching();
            }
        }

        private void AssociatedObject_KeyDown(object sender, KeyEventArgs e)
        {
            // Acts only when the event comes from a TextBox.
            if (sender is TextBox textBox)
            {
                if (e.Key == Key.Enter && e.Key == Key.Enter)
                {
                    textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }
    }
}
