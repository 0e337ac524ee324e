/*
 * Returns one width that is wide enough for the longest localized access-type label, whatever
 * value is bound.
 */
using Passwarden.App.Helpers;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;

namespace Passwarden.App.Converters
{
    public class UserAccesTypeComboWidthConverter : IValueConverter
    {
        #region IValueConverter Members
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Picks the longest of the three localized labels by character count; on a tie the
            // earlier label in the array wins, because OrderByDescending keeps the original order.
            var maxlen = new[] { "VIEWER".GetLocalizedString(), "EDITOR".GetLocalizedString(), "ADMIN".GetLocalizedString() }.OrderByDescending(cur => cur.Length).First();
            // Adds 36 to the measured width, so a label that measures 50 gives 86.
            return MeasureString.GetSize(maxlen, 12).Width + 3 * 12;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        #endregion
    }
}
