/*
 * Picks one of two brushes set on the converter from a boolean binding value, and both directions
 * apply the same test.
 */
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class BoolToBrushConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Only a boxed true matches; false or any other object, even the string "True", yields
            // FalseBrush.
            if (value.Equals(true))
            {
                return TrueBrush;
            }

            return FalseBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns a brush, not a bool, by repeating Convert's test.
            if (value.Equals(true))
            {
                return TrueBrush;
            }

            return FalseBrush;
        }

        public SolidColorBrush TrueBrush { get; set; }
        public SolidColorBrush FalseBrush { get; set; }
    }
}
