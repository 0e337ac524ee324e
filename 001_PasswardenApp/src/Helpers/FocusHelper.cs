/*
 * Moves keyboard focus to the next or previous element in tab order from a key handler. The key
 * event is marked handled only when focus actually moved, so other handlers still see the key
 * otherwise.
 */
using System.Windows;
using System.Windows.Input;

namespace Passwarden.App.Helpers
{
    public static class FocusHelper
    {
        //provide keyboard move to the next UI element
        public static void MoveToNextUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Next);
            // Nothing happens when nothing has focus or the focused element is not a UIElement.
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }
        //provide keyboard move to the previous UI element
        public static void MoveToPrevUIElement(KeyEventArgs e)
        {
            TraversalRequest tRequest = new TraversalRequest(FocusNavigationDirection.Previous);
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;
            if (keyboardFocus != null)
            {
                if (keyboardFocus.MoveFocus(tRequest))
                {
                    e.Handled = true;
                }
            }
        }
    }
}
