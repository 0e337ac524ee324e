/*
 * Labels auto-lock slider positions 1 to 8 with the same period text that AutoLockToTextConverter
 * gives for the matching seconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Passwarden.App.Helpers;

namespace Passwarden.App.Converters
{
    public class AutomaticLogoutSliderValueToTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToInt32 takes the slider's double directly, so position 5.0 shows "5 " plus the MIN
            // string. Out-of-range positions yield an empty label, with no default.
            switch (System.Convert.ToInt32(value))
            {
                case 1: return "15 " + "SEC".GetLocalizedString();
                case 2: return "30 " + "SEC".GetLocalizedString();
                case 3: return "1 " + "MIN".GetLocalizedString();
                case 4: return "3 " + "MIN".GetLocalizedString();
                case 5: return "5 " + "MIN".GetLocalizedString();
                case 6: return "10 " + "MIN".GetLocalizedString();
                case 7: return "15 " + "MIN".GetLocalizedString();
                case 8: return "30 " + "MIN".GetLocalizedString();
                default: return "";
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Labels are display-only, so there is nothing to convert back.
            throw new NotSupportedException();
        }
    }
}
