/*
 * Translates auto-lock periods in seconds to slider positions 1 to 8 and back, so a slider with
 * integer steps can edit a setting stored in seconds.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Passwarden.App.Converters
{
    public class AutoLockToTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast needs a boxed int. Periods not in the list land on position 5; for
            // example 120 gives 5.
            var autoLockIndex = ((int)value);
            return autoLockIndex == 15 ? 1 :
                   autoLockIndex == 30 ? 2 :
                   autoLockIndex == 60 ? 3 :
                   autoLockIndex == 180 ? 4 :
                   autoLockIndex == 300 ? 5 :
                   autoLockIndex == 600 ? 6 :
                   autoLockIndex == 900 ? 7 :
                   autoLockIndex == 1800 ? 8 :
                   5;
        }


        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Convert.ToInt32 accepts the slider's double and rounds to the nearest integer, with
            // .5 going to the even neighbour, so 3.4 becomes 3 and then 60 seconds.
            var autoLockOption = System.Convert.ToInt32(value);

            // Positions outside 1 to 8 give 300 seconds. That is the same default Convert maps to
            // position 5, so a round trip stays consistent.
            return autoLockOption == 1 ? 15 :
                   autoLockOption == 2 ? 30 :
                   autoLockOption == 3 ? 60 :
                   autoLockOption == 4 ? 180 :
                   autoLockOption == 5 ? 300 :
                   autoLockOption == 6 ? 600 :
                   autoLockOption == 7 ? 900 :
                   autoLockOption == 8 ? 1800 :
                   300;
        }
    }
}
