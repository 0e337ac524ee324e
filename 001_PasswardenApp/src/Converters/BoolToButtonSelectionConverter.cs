/*
 * Same mapping as BoolToBrushConverter: a boolean binding value selects TrueBrush or FalseBrush,
 * and ConvertBack repeats the test rather than inverting it.
 */
using RpcClientExtended.DataObjects;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class BoolToButtonSelectionConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // value must be non-null because Equals is called on it; only a boxed true picks
            // TrueBrush, and every other value picks FalseBrush.
            if (value.Equals(true))
            {
                return TrueBrush;
            }

            return FalseBrush;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value.Equals(true))
            {
                return TrueBrush;
            }

            return FalseBrush;
        }

        /// <summary>
        /// Both brushes stay null unless assigned, and Convert returns them as they are.
        /// </summary>
        public SolidColorBrush TrueBrush { get; set; }
        public SolidColorBrush FalseBrush { get; set; }
    }
}
