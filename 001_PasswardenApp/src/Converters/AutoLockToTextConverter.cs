/*
 * Turns an auto-lock period in seconds into display text, made of a number and the localized SEC
 * or MIN unit.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Passwarden.App.Helpers;

namespace Passwarden.App.Converters
{
    public class AutoLockToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only the eight listed periods get their own text, and any other integer reads as
            // five minutes; for example 120 shows "5 " plus the MIN string. The unboxing cast
            // needs a boxed int.
            switch ((int)value)
            {
                case 15: return "15 " + "SEC".GetLocalizedString();
                case 30: return "30 " + "SEC".GetLocalizedString();
                case 60: return "1 " + "MIN".GetLocalizedString();
                case 180: return "3 " + "MIN".GetLocalizedString();
                case 300: return "5 " + "MIN".GetLocalizedString();
                case 600: return "10 " + "MIN".GetLocalizedString();
                case 900: return "15 " + "MIN".GetLocalizedString();
                case 1800: return "30 " + "MIN".GetLocalizedString();
                default: return "5 " + "MIN".GetLocalizedString();
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The binding is one-way, so changing the text never sets the period.
            throw new NotSupportedException();
        }
    }
}
