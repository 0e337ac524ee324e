/*
 * Maps between an AccessType value and the matching entry of AccessTypeComboItem.List, so a combo
 * box bound through this converter can show and set a role.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using Passwarden.App.Models;

namespace Passwarden.App.Converters
{

    public class AccessTypeComboItemToAccesTypeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // This relies on List holding the ADMIN, EDITOR and VIEWER items at indexes 0, 1 and
            // 2. Any other enum value shows the first item. The unboxing cast throws if value is
            // not an AccessType.
            switch ((AccessType)value)
            {
                case AccessType.ADMIN:
                    return AccessTypeComboItem.List[0];
                case AccessType.EDITOR:
                    return AccessTypeComboItem.List[1];
                case AccessType.VIEWER:
                    return AccessTypeComboItem.List[2];
                default:
                    return AccessTypeComboItem.List[0];
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // With no selection the source gets VIEWER, but a selected item whose AccessType
            // matches no case gives ADMIN.
            if (value == null)
            {
                return AccessType.VIEWER;
            }
            switch (((AccessTypeComboItem)value).AccessType)
            {
                case AccessType.ADMIN:
                    return AccessType.ADMIN;
                case AccessType.EDITOR:
                    return AccessType.EDITOR;
                case AccessType.VIEWER:
                    return AccessType.VIEWER;
                default:
                    return AccessType.ADMIN;
            }
        }
    }
}
