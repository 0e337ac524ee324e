/*
 * Builds WPF data bindings in code, one general form and one for a source's Value property.
 */
using System.Windows;
using System.Windows.Data;

namespace Passwarden.App.Helpers
{
    public static class BindHelper
    {
        public static void SetBinding(DependencyObject elem, DependencyProperty dpToBind, object bindSource, string bindPath)
        {
            var binding = new Binding();
            binding.Path = new PropertyPath(bindPath);
            binding.Source = bindSource;
            BindingOperations.SetBinding(elem, dpToBind, binding);
        }

        /// <summary>
        /// Two-way binding to Value; with validation it reports IDataErrorInfo errors and writes
        /// back on lost focus, otherwise on every property change.
        /// </summary>
        public static void SetBindingFrameworkElement(FrameworkElement elem, DependencyProperty dpToBind, object bindSource, IValueConverter converter = null, bool enableValidation = false)
        {
            var binding = new Binding("Value");
            binding.Source = bindSource;
            binding.Mode = BindingMode.TwoWay;

            if (enableValidation)
            {
                binding.ValidatesOnDataErrors = true;
                binding.NotifyOnValidationError = true;
                binding.UpdateSourceTrigger = UpdateSourceTrigger.LostFocus;
            }
            else
            {
                binding.UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged;
            }

            if (converter != null)
                binding.Converter = converter;

            elem.SetBinding(dpToBind, binding);
        }
    }
}
