/*
 * Produces the text a custom combo box shows for an item. values[0] is the item, values[1] a bool
 * flag for localization, and the optional values[2] a property name read by reflection.
 */
using System;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using Passwarden.App.Helpers;

namespace Passwarden.App.Converters
{
    public class CustomComboBoxDisplayMemberPathToContentConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // With no item there is nothing to show, so the flag and path are not read.
            if (values[0] == null)
            {
                return null;
            }

            // values[1] must be a boxed bool, or the unboxing cast throws.
            if ((bool)values[1] == true)//need to localize
            {
                // values[2] is used only when it is bound and resolved; an unresolved binding
                // passes DependencyProperty.UnsetValue.
                if (values.Length > 2 && values[2] != DependencyProperty.UnsetValue && values[2] != null)
                {
                    // GetProperty looks up a single public property by exact name, so a dotted
                    // path such as "A.B" is not followed.
                    var propInfo = values[0].GetType().GetProperty(values[2].ToString());

                    if (propInfo != null)
                    {
                        var prop = propInfo.GetValue(values[0]);
                        return prop?.ToString()?.GetLocalizedString();
                    }

                    // An unknown property name falls back to the item itself, which WPF then
                    // displays through its own ToString.
                    return values[0];
                }
                else
                {
                    // Without a path the item's ToString serves as the localization key.
                    return values[0].ToString().GetLocalizedString();
                }

            }
            else
            {
                if (values.Length > 2 && values[2] != DependencyProperty.UnsetValue && values[2] != null)
                {
                    return values[0].GetType().GetProperty(values[2].ToString()).GetValue(values[0])?.ToString();
                }
                else
                {
                    // Without a path, only string items produce text; any other item type yields
                    // null.
                    return values[0] as string;
                }

            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
