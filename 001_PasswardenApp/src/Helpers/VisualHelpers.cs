using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Helpers
{
    public static class VisualHelpers
    {
        /// <summary>
        /// The first element of type T below parent in the visual tree, depth first; with a name,
        /// the first one of that name.
        /// </summary>
        public static T FindVisualChild<T>(this DependencyObject parent, string name = null) where T : DependencyObject
        {
            if (parent == null)
            {
                return null;
            }

            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T found && (name == null || (child as FrameworkElement)?.Name == name))
                {
                    return found;
                }

                var below = FindVisualChild<T>(child, name);
                if (below != null)
                {
                    return below;
                }
            }

            return null;
        }

        public static T FindChild<T>(this DependencyObject parent) where T : DependencyObject
        {
            return FindVisualChild<T>(parent);
        }

        /// <summary>
        /// Removes the bindings of the element and of everything below it, so a page that is left
        /// no longer holds its view models.
        /// </summary>
        public static void ClearBindings(this DependencyObject element)
        {
            BindingOperations.ClearAllBindings(element);
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                ClearBindings(VisualTreeHelper.GetChild(element, i));
            }
        }
    }
}
