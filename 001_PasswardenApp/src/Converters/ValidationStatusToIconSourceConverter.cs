/*
 * Maps a bound validation status to an icon from the application resources, with a separate
 * drawing image for invalid, unchanged and valid; ConvertBack throws, so the binding can only run
 * from source to target.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace Passwarden.App.Converters
{
    public class ValidationStatusToIconSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null value throws when it is unboxed to the enum.
            switch ((Models.ValidationStatus)value)
            {
                case Models.ValidationStatus.Invalid:
                    return (DrawingImage)Application.Current.Resources["ValidationBadIcon"];
                case Models.ValidationStatus.NotChanged:
                    return (DrawingImage)Application.Current.Resources["ValidationDefaultIcon"];
                case Models.ValidationStatus.Valid:
                    return (DrawingImage)Application.Current.Resources["ValidationGoodIcon"];
                // Statuses outside the three listed cases give null, which leaves the image empty.
                default:
                    return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
