/*
 * Converts record date text back into a Unix timestamp string, while the forward direction always
 * shows empty text.
 */
using RpcClientExtended.DataObjects;
using System;
using System.Windows;
using System.Windows.Data;

namespace Passwarden.App.Converters
{
    public class RecordDateTimeTextToUnixMsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (string.IsNullOrWhiteSpace(value as string))
            {
                return "";
            }

            // TryParse reads the text with the current thread culture, not the culture argument.
            // Text it cannot parse yields an empty string, as blank text does.
            if (DateTime.TryParse(value as string, out DateTime result))
            {
                return UITypesSerializer.DateTimeToUnixTimeStampSecondsUniversal(result).ToString();
            }

            return "";
        }
    }
}
