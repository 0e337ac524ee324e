/*
 * Freezable carrying an arbitrary object in its Data dependency property, usable as a resource for
 * binding.
 */
using System.Windows;

namespace Passwarden.App.Helpers
{
    public class BindingProxy : Freezable
    {
        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data", typeof(object),
                typeof(BindingProxy));

        public object Data
        {
            get { return GetValue(DataProperty); }
            set { SetValue(DataProperty, value); }
        }

        /// <summary>
        /// Freezable requires this to create new instances, e.g. when the proxy is cloned.
        /// </summary>
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxy();
        }
    }
}
